/*
 * Runs the project jobs through AppHarness: choosing the sample project, picking an alignment, a
 * transformation, a KML pins file and KML lines, clearing them, and restarting the app to restore
 * or reset them from saved settings. The alignment polyline carries the tag "Alignment", and
 * KmlLines picks the untagged ones. TapRow presses a tick in a lines-list row built in code, and
 * Setting reads saved values, with "(unset)" for a missing key. Tests that edit sample files write
 * into the app's own data folder, so each harness works on its own copy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// The project jobs: project folder, alignment, transformation, pins file, KML lines, and the
    /// later start that restores them.
    /// </summary>
    public class ProjectJobTests
    {
        // Haul 2.nst at chainage 250 and 100, offset 0.
        const double Lat250 = 53.13576589, Lng250 = -4.24964961, Lat100 = 53.13464401, Lng100 = -4.25086814;

        // A tick or swatch of a line row built in code (row 1 OGL, row 2 Proposed; child 1 map, 2 cross-section).
        static void TapRow(AppHarness app, int row, int child)
        {
            // Rows are Grids inside the StackLayout. Row 0 is the "Google Section" row.
            var grid = (Grid)app.Get<StackLayout>("gridLinesList").Children[row];
            ((IButtonController)grid.Children[child]).SendClicked();
            // Needed so the click's queued work, like redrawing ticks, is done before the next
            // step.
            app.Run();
        }

        static string Setting(string key)
        {
            // "(unset)" cannot be mistaken for the "none" and "None Found" values the app saves.
            return CrossSettings.Current.GetValueOrDefault(key, "(unset)");
        }

        static Polyline[] KmlLines(AppHarness app)
        {
            // The alignment polyline is tagged and KML lines are not, so this leaves only KML
            // lines.
            return app.Map.Polylines.Where(l => l.Tag == null).ToArray();
        }

        // OGL.kml: 6 strings, style ff13458b width 3; Proposed.kml: 7 strings, ff0000ff width 2.
        static void ShowOglOnMapAndCrossSectionAndProposedOnMap(AppHarness app)
        {
            // Ticks OGL for the map, Proposed for the map and OGL for the cross-section, then
            // confirms. Nothing is drawn until the confirm.
            app.Tap("buttonLinesPick");
            TapRow(app, 1, 1);
            TapRow(app, 2, 1);
            TapRow(app, 1, 2);
            app.Tap("buttonConfirmLine");
        }

        [Fact]
        public void ChoosingTheSampleProjectDrawsItsAlignmentAndListsItsFiles()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                Assert.Equal("Sample Project", app.Text("labelCurProject"));
                Assert.Equal("Haul 2.nst", app.Text("labelCurAlignment"));
                Assert.Equal("None Selected", app.Text("labelCurPins"));
                Assert.Equal("None Selected", app.Text("labelCurLines"));
                // Only the .kml files in the project folder are offered as pins.
                Assert.Equal(new[] { "OGL.kml", "Proposed.kml" }, app.Get<Picker>("pickerPins").Items);
                // The built-in default always comes first, then the .dat files.
                Assert.Equal(new[] { "Default (OSGB36)", "Site Grid.dat" }, app.Get<Picker>("pickerTransform").Items);
                Assert.Equal(new[] { "Google Section", "OGL", "Proposed" },
                    app.Get<StackLayout>("gridLinesList").Children.Select(r => ((Label)((Grid)r).Children[0]).Text));
                // Choosing the project draws the alignment and nothing else.
                Assert.Equal("Alignment", app.Map.Polylines.Single().Tag);
                Assert.Equal("Sample Project", Setting("currentFolder"));
            }
        }

        [Fact]
        public void ProjectPickWithoutTheSampleFolderGivesItsAlert()
        {
            using (var app = new AppHarness("No"))
            {
                // With the sample project gone, the Transformation folder alone is not counted as
                // a project.
                Directory.Delete(app.Data + "/NRG/Sample Project", true);
                app.Tap("buttonFile");
                app.Tap("menu");
                app.Tap("buttonProjectPick");
                Assert.Equal("Error: There are no project folders found within the NRG folder", app.Dialogs.Last());
                // With no folders left under NRG at all, the label shows "None Found".
                Directory.Delete(app.Data + "/NRG/Transformation", true);
                app.Tap("buttonProjectPick");
                Assert.Equal("None Found", app.Text("labelCurProject"));
            }
        }

        [Fact]
        public void LoadingTheAlignmentDrawsItOnTheRoadAndGivesChainages()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                // The folder pick drew it already: the pick alone must draw it again.
                app.Map.Polylines.Clear();
                app.Tap("buttonAlignmentPick");
                app.Pick("pickerNst", "Haul 2.nst");
                var line = app.Map.Polylines.Single();
                Assert.Equal("Alignment", line.Tag);
                Assert.Equal(Color.Blue, line.StrokeColor);
                // Rough metres: 111300 per degree of latitude, and the same scaled by
                // cos(latitude) for longitude. The nearest vertex to the chainage 250 point must
                // be within 1 m.
                double metres = line.Positions.Min(p => Math.Sqrt(Math.Pow((p.Latitude - Lat250) * 111300, 2)
                    + Math.Pow((p.Longitude - Lng250) * 111300 * Math.Cos(Lat250 * Math.PI / 180), 2)));
                Assert.True(metres < 1, metres + " m from the road");
                Assert.Equal("Haul 2.nst", app.Text("labelCurAlignment"));
                app.Gps(Lat100, Lng100);
                Assert.Equal("100", app.Text("labelCh"));
                app.Gps(53.2, -4.1);
                // A point far from the road shows "????".
                Assert.Equal("????", app.Text("labelCh"));
            }
        }

        [Fact]
        public void ChoosingATransformationChangesTheReadOutsAndABrokenFileGivesItsAlert()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Gps(Lat250, Lng250);
                Assert.Equal(("250", "249603"), (app.Text("labelCh"), app.Text("labelEast")));
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Site Grid.dat");
                Assert.Equal("Site Grid.dat", app.Text("labelCurTransformation"));
                // Under the site grid the same fix reads chainage 161 and easting 249550, not 250
                // and 249603.
                Assert.Equal(("161", "249550"), (app.Text("labelCh"), app.Text("labelEast")));
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Default (OSGB36)");
                Assert.Equal("Default (OSGB36)", app.Text("labelCurTransformation"));
                // Going back to the default gives the first read-outs again.
                Assert.Equal(("250", "249603"), (app.Text("labelCh"), app.Text("labelEast")));

                // A PHIO that is not a number makes the load fail with an alert.
                File.WriteAllText(app.Data + "/NRG/Transformation/Broken.dat", "PHIO=abc\n");
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Broken.dat");
                Assert.Equal("Error: Failed to load the selected file", app.Dialogs.Last());
            }
        }

        [Fact]
        public void TheDefaultTransformationChosenAgainIsRestoredWithoutAnError()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Site Grid.dat");
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Default (OSGB36)");
                // The alerts so far are cleared, so only those raised by the restart are checked.
                app.Dialogs.Clear();
                app.Start("Yes");
                // The only alert is the start prompt, so the default transformation loads again
                // without an error.
                Assert.Equal(new[] { "Load Sample Project" }, app.Dialogs);
                Assert.Equal("Default (OSGB36)", Setting("currentTransformation"));
            }
        }

        [Fact]
        public void LoadingPinsFromAKmlFileAddsItsPointsAsPins()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonPinsPick");
                app.Pick("pickerPins", "OGL.kml");
                // Labels keep the quoted name and description from the KML.
                Assert.Equal(new[] { "\"SL1\",\"Spot level\"", "\"SL2\",\"Spot level\"", "\"SL3\",\"Spot level\"" },
                    app.Map.Pins.Select(p => p.Label));
                Assert.Equal(new Position(53.13575407, -4.24944188), app.Map.Pins[1].Position);
                Assert.Equal("OGL.kml", app.Text("labelCurPins"));
                // Loading pins hides the file panel.
                Assert.False(app.Get<Grid>("gridFileContent").IsVisible);

                // A point without altitude gets level 0; unreadable points are left out with one
                // alert, and an unreadable file gives it too.
                app.Tap("buttonPinsPick");
                app.Dialogs.Clear();
                var proposed = Path.Combine(app.Data, "NRG", "Sample Project", "Proposed.kml");
                // Drops the altitude from one point and makes two points unreadable as "x,y".
                File.WriteAllText(proposed, File.ReadAllText(proposed).Replace("53.13464401,22.500", "53.13464401").Replace("-4.24906017,53.13604819", "x,y").Replace("-4.24612487,53.13639276", "x,y"));
                app.Pick("pickerPins", "Proposed.kml");
                // The point without altitude is kept with a tag of "0". The two unreadable points
                // are left out.
                Assert.Equal("0", app.Map.Pins.Single().Tag);
                // Two bad points give one alert between them.
                Assert.Equal("Error: Failed to load the pin file", app.Dialogs.Single());
                app.Tap("buttonPinsPick");
                // A file cut off at "<kml>" cannot be parsed, which adds a second alert.
                File.WriteAllText(Path.Combine(app.Data, "NRG", "Sample Project", "OGL.kml"), "<kml>");
                app.Pick("pickerPins", "OGL.kml");
                Assert.Equal(2, app.Dialogs.Count);
            }
        }

        [Fact]
        public void LinesTickedForTheMapAreDrawnInTheirKmlStyleAndTheSelectionIsSaved()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                ShowOglOnMapAndCrossSectionAndProposedOnMap(app);
                var lines = KmlLines(app);
                // 6 OGL strings plus 7 Proposed strings.
                Assert.Equal(13, lines.Length);
                // KML colours are aabbggrr, so ff13458b becomes #8B4513 and ff0000ff becomes
                // #FF0000. The widths come from the style.
                Assert.All(lines.Take(6), l => Assert.Equal((Color.FromHex("#8B4513"), 3f), (l.StrokeColor, l.StrokeWidth)));
                Assert.All(lines.Skip(6), l => Assert.Equal((Color.FromHex("#FF0000"), 2f), (l.StrokeColor, l.StrokeWidth)));
                Assert.Equal("Multiple Selected", app.Text("labelCurLines"));
                // Saved names end in a comma, one per ticked line.
                Assert.Equal("OGL,Proposed,", Setting("mapLineString"));
                Assert.Equal("OGL,", Setting("crossLineString"));
            }
        }

        [Fact]
        public void KmlLinesWithPointsOnSeparateLinesAreReadInACommaDecimalLocale()
        {
            var culture = CultureInfo.CurrentCulture;
            // A comma-decimal culture, to check that coordinates are still read with a point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var app = AppHarness.WithSampleProject())
                {
                    app.Tap("buttonLinesPick");
                    var ogl = Path.Combine(app.Data, "NRG", "Sample Project", "OGL.kml");
                    // Putting each point after the first on its own line checks that a newline
                    // separates tuples just as a space does.
                    File.WriteAllText(ogl, File.ReadAllText(ogl).Replace(" -4.", "\n-4."));
                    TapRow(app, 1, 1);
                    app.Tap("buttonConfirmLine");
                    var first = KmlLines(app)[0];
                    // KML gives lon,lat, and the first Position is built as lat then lng.
                    Assert.Equal((56, new Position(53.13393694, -4.25183760)), (first.Positions.Count, first.Positions[0]));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClearingLinesAndPinsLeavesTheAlignment()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonPinsPick");
                app.Pick("pickerPins", "OGL.kml");
                app.Tap("buttonFile");
                ShowOglOnMapAndCrossSectionAndProposedOnMap(app);
                // Clearing lines leaves only the alignment polyline and saves "none".
                app.Tap("buttonClearLines");
                Assert.Equal("Alignment", app.Map.Polylines.Single().Tag);
                Assert.Equal("None Selected", app.Text("labelCurLines"));
                Assert.Equal("none", Setting("mapLineString"));
                app.Tap("buttonClearPins");
                Assert.Empty(app.Map.Pins);
                Assert.Equal("None Selected", app.Text("labelCurPins"));
                // Clearing pins saves "None Found".
                Assert.Equal("None Found", Setting("currentPins"));
            }
        }

        [Fact]
        public void ALaterStartRestoresTheProjectOnYesAndResetsItOnNo()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonTransformationPick");
                app.Pick("pickerTransform", "Site Grid.dat");
                app.Tap("buttonPinsPick");
                app.Pick("pickerPins", "OGL.kml");
                app.Tap("buttonFile");
                ShowOglOnMapAndCrossSectionAndProposedOnMap(app);

                // Restarting with "Yes" reloads everything from the saved settings.
                app.Start("Yes");
                Assert.Equal("Sample Project", app.Text("labelCurProject"));
                Assert.Equal("Haul 2.nst", app.Text("labelCurAlignment"));
                Assert.Equal("Site Grid.dat", app.Text("labelCurTransformation"));
                Assert.Equal("OGL.kml", app.Text("labelCurPins"));
                Assert.Equal(3, app.Map.Pins.Count);
                Assert.Equal("Multiple Selected", app.Text("labelCurLines"));
                Assert.Equal(13, KmlLines(app).Length);
                // The alignment must not be drawn twice on restore.
                Assert.Single(app.Map.Polylines, l => (string)l.Tag == "Alignment");
                app.Gps(Lat250, Lng250);
                // The restored site grid is in use, so chainage 250 reads 161.
                Assert.Equal("161", app.Text("labelCh"));
                app.Tap("buttonFile");
                app.Tap("buttonLinesPick");
                var ogl = (Grid)app.Get<StackLayout>("gridLinesList").Children[1];
                Assert.Equal(("checkMarkSmall.png", "checkMarkSmall.png"),
                    ((string)((Button)ogl.Children[1]).Image, (string)((Button)ogl.Children[2]).Image));

                // A saved line file that no longer loads is reported once.
                CrossSettings.Current.AddOrUpdateValue("currentLines", "Gone.kml");
                app.Dialogs.Clear();
                app.Start("Yes");
                // Exactly one error alert comes from the missing file, even though the rest still
                // loads.
                Assert.Equal("Error: Failed to load the selected file", app.Dialogs.Single(d => d.StartsWith("Error")));

                // "No" resets the project and writes the reset values back to settings.
                app.Start("No");
                Assert.Equal("None Selected", app.Text("labelCurProject"));
                Assert.Empty(app.Map.Pins);
                Assert.Empty(app.Map.Polylines);
                Assert.Equal(("None Found", "None Found", "none", "none"),
                    (Setting("currentFolder"), Setting("currentPins"), Setting("mapLineString"), Setting("crossLineString")));
                app.Dialogs.Clear();
                // After the reset, a start with no answer raises no dialog at all.
                app.Start();
                Assert.Empty(app.Dialogs);
            }
        }
    }
}
