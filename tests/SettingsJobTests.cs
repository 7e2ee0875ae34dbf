/*
 * Drives the app through AppHarness by tapping, picking, typing and sending GPS fixes, then reads
 * labels, view visibility, map state, dialogs and opened addresses to check the display, map, menu
 * and layout settings. Most tests then call Start to begin again on the same data and check that
 * the chosen values come back, so each setting has to be saved before that call. The Upgrade and
 * Store constants are what the demo prompt and its accept path must produce. TapView fires tap
 * recognizers directly on views the harness cannot find by name.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.Settings;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// Display settings, menus, layout, links and the demo's upgrade prompts, each seen at once
    /// and after a later start on the same data.
    /// </summary>
    public class SettingsJobTests
    {
        /// <summary>
        /// Exact prompt text compared in DemoFeaturesOnlyOfferTheUpgrade, so any change to the
        /// app's wording must be made here too.
        /// </summary>
        const string Upgrade = "This feature is not available in the demo, would you like to upgrade?";
        /// <summary>
        /// Address expected in app.Opened once the upgrade prompt is answered with "Upgrade".
        /// </summary>
        const string Store = "https://play.google.com/store/apps/details?id=com.example.alignmentViewer";

        [Fact]
        public void ReadOutSettingsChangeTheChainageAndOffsetAndComeBack()
        {
            // The sample project supplies the alignment that the GPS fixes below are measured
            // against.
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                // At this fix the sample alignment gives a chainage that reads 400 with the
                // default rounding.
                app.Gps(53.13626408, -4.24760473);
                Assert.Equal("400", app.Text("labelCh"));
                app.Pick("pickerOffset", "Left/Right");
                Assert.Equal("0 Right", app.Text("labelOff"));
                app.Pick("pickerInternational", "Station");
                Assert.Equal("ST", app.Text("labelChStart"));
                app.Pick("pickerDecimalPlace", "2");
                // With two decimal places the same fix reads 399.98, which is why the default
                // showed 400, and the offset of 0 becomes 0.01.
                Assert.Equal("399.98", app.Text("labelCh"));
                Assert.Equal("0.01 Right", app.Text("labelOff"));
                app.Pick("pickerFormat", "10+000");
                Assert.Equal("10+000", app.Text("labelCurFormat"));
                // The 10+000 format splits the chainage into thousands and a remainder, so 399.98
                // becomes 0+399.98.
                Assert.Equal("0+399.98", app.Text("labelCh"));
                app.Pick("pickerFontSize", "Large");
                Assert.Equal(25, app.Get<Label>("labelCh").FontSize);

                // Start begins again on the same data, so every value below has to come from what
                // was saved. The fix is sent again so the read-outs have a position to show.
                app.Start("Yes");
                app.Gps(53.13626408, -4.24760473);
                // Each picker's choice shows in its own label, and all five are checked in one
                // pass with Select.
                Assert.Equal(new[] { "Left/Right", "Station", "10+000", "2", "Large" },
                    new[] { "labelOffsetDisplay", "labelInternational", "labelCurFormat", "labelDecimalPlaces", "labelFontSize" }.Select(app.Text));
                Assert.Equal("ST", app.Text("labelChStart"));
                Assert.Equal("0+399.98", app.Text("labelCh"));
                Assert.Equal("0.01 Right", app.Text("labelOff"));
                Assert.Equal(25, app.Get<Label>("labelCh").FontSize);
            }
        }

        [Fact]
        public void MapSettingsChangeTheMapAndComeBack()
        {
            // The harness argument answers the first start's manual prompt, and "No" leaves
            // app.Opened empty for these tests.
            using (var app = new AppHarness("No"))
            {
                app.Pick("pickerMapType", "Satellite Map");
                Assert.Equal(MapType.Satellite, app.Map.MapType);
                Assert.Equal(Color.White, app.Get<Label>("labelScale").TextColor);
                app.Tap("buttonCrossHair");
                Assert.Equal("Disabled", app.Text("labelCrossHair"));
                // Turning the cross hair off empties the image source rather than hiding the view.
                Assert.True(app.Get<Image>("crossHairs").Source.IsEmpty);
                app.Tap("buttonScrollMap");
                // With map scrolling on, a fix recentres the map, and the centre is compared to
                // the fix to six decimal places.
                app.Gps(53.13626408, -4.24760473);
                Assert.Equal(53.13626408, app.Map.VisibleRegion.Center.Latitude, 6);
                app.Pick("pickerUnits", "Imperial");
                Assert.EndsWith("ft", app.Text("labelScale"));
                app.Tap("buttonScaleBar");
                Assert.False(app.Get<Frame>("frameScale").IsVisible);
                app.Type("entryCountryCode", "GB");

                // After the restart every map choice, including the typed country code, must be
                // read back from saved settings.
                app.Start();
                Assert.Equal(MapType.Satellite, app.Map.MapType);
                Assert.Equal("Satellite Map", app.Text("labelMapType"));
                Assert.Equal(Color.White, app.Get<Frame>("frameScaleLeft").BackgroundColor);
                Assert.Equal("Disabled", app.Text("labelCrossHair"));
                Assert.Equal("Enabled", app.Text("labelScrollMap"));
                Assert.Equal("Disabled", app.Text("labelCurScaleBar"));
                Assert.False(app.Get<Frame>("frameScale").IsVisible);
                Assert.Equal("GB", app.Text("entryCountryCode"));

                // A long press steps on from the restored type and is not saved.
                app.Map.SendMapLongClicked(new Position(53.13, -4.25));
                // Run lets the long-press handling take effect before the map type is read.
                app.Run();
                Assert.Equal(MapType.Hybrid, app.Map.MapType);
                Assert.Equal("Hybrid Map", app.Text("labelMapType"));
                // The stored value is still the one saved when Satellite was picked, so a restart
                // would return to Satellite, not Hybrid.
                Assert.Equal(1, CrossSettings.Current.GetValueOrDefault("mapType", 0));
            }
        }

        [Fact]
        public void TheMapCanOnlyBeHiddenInLandscapeOrWithTheCrossSection()
        {
            using (var app = new AppHarness("No"))
            {
                app.Tap("buttonMapStatus");
                // In portrait with no cross-section, the map button only shows this notice and
                // leaves the map visible.
                Assert.Equal("Notice: The map can only be disabled when landscape mode or cross-section view are enabled", app.Dialogs.Last());
                Assert.True(app.Map.IsVisible);
                // Turning the cross-section on is what lets the second tap hide the map.
                app.Tap("buttonCrossSection");
                app.Tap("buttonMapStatus");
                Assert.Equal("Disabled", app.Text("labelCurMapStatus"));
                Assert.False(app.Map.IsVisible);
            }
        }

        [Fact]
        public void RulersChoiceComesBack()
        {
            using (var app = new AppHarness("No"))
            {
                app.Tap("buttonCrossSection");
                Assert.True(app.Get<View>("xScaleCanvasView").IsVisible);
                app.Tap("buttonScale");
                Assert.Equal("Disabled", app.Text("labelCurScale"));
                Assert.False(app.Get<View>("xScaleCanvasView").IsVisible);

                // The rulers choice is saved on its own, so after the restart the cross-section
                // opens with both rulers hidden.
                app.Start();
                Assert.Equal("Disabled", app.Text("labelCurScale"));
                app.Tap("buttonEnabledCrossSection");
                Assert.True(app.Get<Grid>("gridCrossection").IsVisible);
                Assert.False(app.Get<View>("xScaleCanvasView").IsVisible);
                Assert.False(app.Get<View>("yScaleCanvasView").IsVisible);
            }
        }

        [Fact]
        public void MenuSectionsAndTheSettingsPanelOpenCloseAndSectionsAreRemembered()
        {
            using (var app = new AppHarness("No"))
            {
                app.Tap("buttonFile");
                // The file button shows a back image while the file content replaces gridMain.
                Assert.Equal("Back.png", app.Get<Button>("buttonFile").Image.File);
                Assert.False(app.Get<Grid>("gridMain").IsVisible);
                app.Tap("menu");
                app.Tap("menu1");
                Assert.True(app.Get<StackLayout>("settingsExpander").IsVisible);
                Assert.Equal("DropUp.png", app.Get<Button>("buttonCollapseSettings").Image.File);
                app.Tap("CollapseSettings");
                Assert.False(app.Get<StackLayout>("settingsExpander").IsVisible);
                // The open area beside the Map header toggles its section too.
                TapView(app, ((StackLayout)app.Get<StackLayout>("menu2").Parent).Children[1]);
                Assert.True(app.Get<StackLayout>("mapExpander").IsVisible);
                app.Tap("buttonFile");
                Assert.Equal("SettingsIcon.png", app.Get<Button>("buttonFile").Image.File);
                Assert.True(app.Get<Grid>("gridMain").IsVisible);
                Assert.False(app.Get<Grid>("gridFileContent").IsVisible);

                app.Start();
                // Expected state of the four sections in this order after the restart: file and
                // map open, settings and cross-section closed, matching the taps above.
                Assert.Equal(new[] { true, false, true, false },
                    new[] { "fileExpander", "settingsExpander", "mapExpander", "crossSectionExpander" }.Select(n => app.Get<StackLayout>(n).IsVisible));
            }
        }

        [Fact]
        public void LandscapeMovesThePanelsAndShowsTheReadOuts()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Gps(53.13576589, -4.24964961);
                // 800 by 400 is wider than tall, so the page switches to landscape after Run.
                HeadlessPlatform.Layout(app.Page, 800, 400);
                app.Run();
                var gridMain = app.Get<Grid>("gridMain");
                // In landscape, gridMenu is taken out of the tree and gridLandscapeMenu is placed
                // in gridMain.
                Assert.Null(app.Get<Grid>("gridMenu").Parent);
                Assert.Same(gridMain, app.Get<Grid>("gridLandscapeMenu").Parent);
                Assert.True(app.Get<Grid>("gridLandscapeChainage").IsVisible);
                // The landscape read-out follows the GPS: this fix gives 250, and the later fix
                // gives 400, the same as in the portrait test.
                Assert.Equal("250", app.Text("labelLandCh"));
                app.Gps(53.13626408, -4.24760473);
                Assert.Equal("400", app.Text("labelLandCh"));
                app.Tap("buttonLandscapeEN");
                var en = app.Get<Grid>("gridLandscapeEN");
                Assert.True(en.IsVisible);
                Assert.Equal(app.Text("labelEast"), app.Text("labelLandEast"));
                app.Tap("gridLandscapeEN");
                // Tapping the panel moves its scale away from 1, and the drag check below depends
                // on that scale.
                Assert.NotEqual(1, en.Scale);
                // A drag reports its running total several times and ends where the finger ends.
                var drag = en.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
                drag.SendPanStarted(en, 1);
                foreach (double x in new[] { 5, 10, 20 })
                {
                    drag.SendPan(en, x, 0, 1);
                    app.Run();
                }
                // Pan totals are cumulative, so the last value, 20, sets the position, divided by
                // the scale and rounded up. If Scale were 2, the translation would be 10.
                Assert.Equal(Math.Ceiling(20 / en.Scale), en.TranslationX);
                app.Tap("buttonLandscapeFile");
                Assert.True(app.Get<Grid>("gridFileContent").IsVisible);
                Assert.Same(gridMain, app.Get<Grid>("gridFileContent").Parent);
                // The second tap closes the file content again before the page returns to
                // portrait.
                app.Tap("buttonLandscapeFile");

                // Back in portrait, the menu returns to fullGrid and the landscape menu is
                // removed.
                HeadlessPlatform.Layout(app.Page, 400, 800);
                app.Run();
                Assert.Same(app.Get<Grid>("fullGrid"), app.Get<Grid>("gridMenu").Parent);
                Assert.Null(app.Get<Grid>("gridLandscapeMenu").Parent);
                Assert.True(app.Get<Grid>("gridENPanel").IsVisible);
            }
        }

        [Fact]
        public void ManualAndWebsiteOpenTheirAddresses()
        {
            using (var app = new AppHarness("No"))
            {
                app.Tap("buttonNRGIcon");
                app.Tap("buttonLoadManual");
                // Order matters here: the icon opens the website first, then the manual button
                // opens the manual.
                Assert.Equal(new[] { "http://www.vendor.example/", "http://www.vendor.example/downloads/alignmentviewer.pdf" }, app.Opened);
            }
        }

        [Fact]
        public void DemoFeaturesOnlyOfferTheUpgrade()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                // Counted before the demo buttons are tapped, so the final check proves that none
                // of them wrote a file.
                int files = Directory.GetFiles(app.Data, "*", SearchOption.AllDirectories).Length;
                app.Tap("buttonCrossSection");
                foreach (string button in new[] { "buttonSaveGpf", "buttonImport", "buttonCrossSectionElevation" })
                {
                    // Cleared so the check sees only the prompt raised by this button.
                    app.Dialogs.Clear();
                    // Answers are used in order by the next dialogs. Declining must open nothing.
                    app.Answers.Enqueue("No");
                    app.Tap(button);
                    Assert.Equal(new[] { Upgrade }, app.Dialogs);
                    Assert.Empty(app.Opened);
                    app.Answers.Enqueue("Upgrade");
                    app.Tap(button);
                    Assert.Equal(Store, app.Opened.Single());
                    // Emptied so that the next button's Single() sees only its own opened address.
                    app.Opened.Clear();
                }
                Assert.Equal(files, Directory.GetFiles(app.Data, "*", SearchOption.AllDirectories).Length);
            }
        }

        // Taps a view that has no name (the open area beside a menu header).
        static void TapView(AppHarness app, View view)
        {
            // Every tap recognizer on the view is fired, then Run lets the handlers' work finish.
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
            app.Run();
        }
    }
}
