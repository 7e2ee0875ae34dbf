/*
 * Checks the cross-section by reading pixels back from the canvases' last paint. Section builds
 * the common starting state, and Ink turns a pixel column into the y of each drawn line. The
 * expected positions come from the scale in the class summary: offsets map to x and metres of
 * level map to y. Each test then changes entries, pickers, gestures or colours and checks the
 * settings store, the dialog log and the redrawn picture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Plugin.Settings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// The cross-section jobs: the live section of the ticked KML lines, its width, exaggeration,
    /// centring, rulers, zoom/pan/reset/lock/pause, the elevation segment entry and line colours.
    /// The canvas is 760x637 px; at CH 250 with the default width the data spans offsets -20..20,
    /// so offset o is at x = (o + 20) * 19 and a metre of level is 19 px.
    /// </summary>
    public class CrossSectionJobTests
    {
        const double Lat = 53.13576589, Lng = -4.24964961;   // CH 250, offset 0

        // The sample project, a fix on the road, OGL and Proposed ticked for the cross-section and
        // confirmed, then a fix more than a second after start (the canDraw timer). levelShift
        // moves every level of both files.
        static AppHarness Section(double levelShift = 0)
        {
            // Fixing on the road before ticking the lines gives the section a chainage to cut at.
            var app = AppHarness.WithSampleProject();
            app.Gps(Lat, Lng);
            app.Tap("buttonLinesPick");
            foreach (var file in levelShift == 0 ? new string[0] : new[] { "OGL.kml", "Proposed.kml" })
            {
                var path = Path.Combine(app.Data, "NRG", "Sample Project", file);
                // The lookahead matches only a number followed by a space or '<', so in each
                // coordinate tuple only the value after the last comma changes. For example, with
                // levelShift -100, ",21.651 " becomes ",-78.349 ".
                File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), @",(\d+\.\d+)(?=[ <])",
                    m => "," + (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) + levelShift).ToString(CultureInfo.InvariantCulture)));
            }
            // Row 1 is OGL and row 2 is Proposed, as the colour test's saved keys show; child 2 is
            // the tick button.
            Row(app, 1, 2).SendClicked();
            Row(app, 2, 2).SendClicked();
            app.Tap("buttonConfirmLine");
            Thread.Sleep(1100);
            app.Gps(Lat, Lng);
            return app;
        }

        static Button Row(AppHarness app, int row, int child)
        {
            // Children[row] must be a Grid, so a row index past the list or a non-grid child
            // throws.
            return (Button)((Grid)app.Get<StackLayout>("gridLinesList").Children[row]).Children[child];
        }

        static SKBitmap Picture(AppHarness app, string canvas = "canvasView")
        {
            // LastImage is null until the canvas has painted once, so calling this earlier fails.
            return SKBitmap.FromImage(app.Get<SKCanvasView>(canvas).LastImage);
        }

        // The y of the drawn lines in one column (runs of dark, non light-blue pixels, by their middle).
        static List<int> Ink(SKBitmap picture, int x)
        {
            var ys = new List<int>();
            int start = -1;
            // The loop runs one step past the last row so that a run touching the bottom edge is
            // still closed and recorded.
            for (int y = 0; y <= picture.Height; y++)
            {
                bool ink = y < picture.Height && Dark(picture.GetPixel(x, y));
                if (ink && start < 0)
                    start = y;
                else if (!ink && start >= 0)
                {
                    // A run is recorded by its middle. For example, ink on rows 100..103 ends when
                    // y is 104, which records (100 + 103) / 2 = 101.
                    ys.Add((start + y - 1) / 2);
                    start = -1;
                }
            }
            return ys;
        }

        static bool Dark(SKColor c)
        {
            // The colour-sum limit excludes light blue (173+216+230 = 619) and white, while pure
            // blue and red (sum 255) count as dark.
            return c.Alpha > 100 && c.Red + c.Green + c.Blue < 500;
        }

        static void Near(int expected, int actual, int tolerance = 2)
        {
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        static void Gesture(AppHarness app, double pinch, double panX = 0)
        {
            var view = app.Get<SKCanvasView>("canvasView");
            foreach (var g in view.GestureRecognizers.OfType<PinchGestureRecognizer>())
            {
                // The pinch is centred at the view's middle (0.5, 0.5), so zoom keeps offset 0 at
                // the middle column until the pan moves it.
                g.SendPinchStarted(view, new Point(0.5, 0.5));
                g.SendPinch(view, pinch, new Point(0.5, 0.5));
                g.SendPinchEnded(view);
            }
            foreach (var g in view.GestureRecognizers.OfType<PanGestureRecognizer>())
            {
                g.SendPanStarted(view, 1);
                g.SendPan(view, panX, 0, 1);
                g.SendPanCompleted(view, 1);
            }
            app.Run();
        }

        [Fact]
        public void SectionDrawsTheTickedLinesWhereTheyCrossTheRoadAtTheirLevels()
        {
            using (var app = Section())
            {
                Assert.Equal("Enabled", app.Text("labelCrossSection"));
                Assert.True(CrossSettings.Current.GetValueOrDefault("crossSection", false));
                var picture = Picture(app);
                // Centre line 23.875 over OGL 21.651 (between its -4 and +4 strings) at offset 0.
                var centre = Ink(picture, 380);
                Assert.Equal(2, centre.Count);
                Near(42, centre[1] - centre[0]);
                // OGL -20 (20.451) at the left edge, 21.651 at the centre: 1.2 m lower.
                Near(centre[1] + 23, Ink(picture, 0).Single());
                // Proposed ties in to the ground at -7 and +7; past them only OGL is crossed.
                Assert.Single(Ink(picture, 230));
                Assert.Equal(2, Ink(picture, 260).Count);
                Assert.Single(Ink(picture, 530));
                // The offset ruler has its blue zero line under offset 0.
                var ruler = Picture(app, "xScaleCanvasView");
                Assert.Equal(SKColors.Blue, ruler.GetPixel(380, 20));
                Assert.Contains(Enumerable.Range(0, 40), y => Dark(Picture(app, "yScaleCanvasView").GetPixel(5, y)));
                // A fix 6 m left of the road puts the light-blue position marker at offset -6.
                app.Gps(53.135809, -4.249703);
                // Offset -6 is x = (-6 + 20) x 19 = 266. Light blue fails Dark, so the marker is
                // checked by its exact colour and Ink never counts it.
                Assert.Equal(SKColors.LightBlue, Picture(app).GetPixel(266, 10));
            }
        }

        [Fact]
        public void LevelsAllBelowZeroDrawTheSameSectionAndRuler()
        {
            List<int> centre, ticks;
            using (var app = Section())
            {
                centre = Ink(Picture(app), 380);
                // Column 15 of the level ruler is where its ticks are read. Both runs must give
                // the same tick rows, so only the levels' relative spacing may matter to the
                // picture.
                ticks = Ink(Picture(app, "yScaleCanvasView"), 15);
            }
            using (var app = Section(-100))
            {
                Assert.Equal(centre, Ink(Picture(app), 380));
                Assert.Equal(ticks, Ink(Picture(app, "yScaleCanvasView"), 15));
            }
        }

        [Fact]
        public void WithoutCrossingLinesTheSectionSaysNoDataToShow()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonCrossSection");
                Assert.Equal("Enabled", app.Text("labelCrossSection"));
                // The only ink here is the lines' absence: nothing has been ticked yet.
                AssertNoData(Picture(app));
            }
            using (var app = Section())
            {
                // 2 m wide: each line is crossed at most once, so none has a profile.
                app.Type("entryDistance", "2");
                app.Gps(Lat, Lng);
                AssertNoData(Picture(app));
            }
        }

        static void AssertNoData(SKBitmap picture)
        {
            var ink = new List<(int x, int y)>();
            // Every second column is sampled. All ink must lie in rows 300..380, the band round
            // the middle of the 637 px canvas.
            for (int x = 0; x < picture.Width; x += 2)
                ink.AddRange(Ink(picture, x).Select(y => (x, y)));
            Assert.NotEmpty(ink);
            Assert.All(ink, p => Assert.InRange(p.y, 300, 380));
        }

        [Fact]
        public void WidthAndVerticalExaggerationAndTheirBadText()
        {
            using (var app = Section())
            {
                app.Type("entryDistance", "10");
                app.Gps(Lat, Lng);
                Assert.Equal(10.0, CrossSettings.Current.GetValueOrDefault("distance", 50.0));
                // Offsets -5..5 now fill the width: OGL is crossed at -4 and +4 only.
                Assert.Single(Ink(Picture(app), 40));
                Assert.Equal(2, Ink(Picture(app), 100).Count);
                app.Type("entryDistance", "abc");
                // Text that is not a number stores width 0 and does not keep the old value, so the
                // test types 50 back before going on.
                Assert.Equal(0.0, CrossSettings.Current.GetValueOrDefault("distance", 50.0));
                app.Type("entryDistance", "50");

                app.Type("entryVertExag", "3");
                Assert.Equal(3.0, CrossSettings.Current.GetValueOrDefault("vertExag", 1.0));
                var centre = Ink(Picture(app), 380);
                // Exaggeration 3 triples the 42 px level gap to about 126 px, so the tolerance is
                // widened to 4.
                Near(3 * 42, centre[1] - centre[0], 4);
                app.Type("entryVertExag", "abc");
                // Bad text for exaggeration resets both the entry and the stored value to 1.
                Assert.Equal("1", app.Text("entryVertExag"));
                Assert.Equal(1.0, CrossSettings.Current.GetValueOrDefault("vertExag", 0.0));
                centre = Ink(Picture(app), 380);
                Near(42, centre[1] - centre[0]);
            }
        }

        [Fact]
        public void CentreByOffsetPutsThatOffsetInTheMiddleAndRejectsText()
        {
            using (var app = Section())
            {
                app.Tap("buttonCenterSelection");
                app.Pick("pickerCenter", "Centre by Offset");
                Assert.Equal("Centre by Offset", app.Text("labelCurCrossSectionCenter"));
                Assert.True(app.Get<Grid>("gridOffsetCenter").IsVisible);
                app.Type("entryOffsetCenter", "10");
                app.Gps(Lat, Lng);
                Assert.Equal(10.0, CrossSettings.Current.GetValueOrDefault("offsetCenter", 0.0));
                // Offsets -12..20 drawn around 10: offset 0 moves left of the middle.
                var ruler = Picture(app, "xScaleCanvasView");
                // Offset 10 is at the middle column 380 and offset 0 is at 207, which is (380 -
                // 207) / 10 = 17.3 px per metre.
                Assert.Equal(SKColors.Blue, ruler.GetPixel(207, 20));
                Assert.NotEqual(SKColors.Blue, ruler.GetPixel(380, 20));

                app.Type("entryOffsetCenter", "ten");
                // Rejected text raises an alert and leaves the last accepted offset in the entry.
                Assert.Equal("Error: Unrecognized value", app.Dialogs.Last());
                Assert.Equal("10", app.Text("entryOffsetCenter"));

                app.Pick("pickerCenter", "Centre by Mid-point");
                Assert.False(app.Get<Grid>("gridOffsetCenter").IsVisible);
                Assert.False(CrossSettings.Current.GetValueOrDefault("centeredByOffset", true));
            }
        }

        [Fact]
        public void RulersTurnOffAndOnAndDrawTheirTicks()
        {
            using (var app = Section())
            {
                app.Tap("buttonScale");
                Assert.Equal("Disabled", app.Text("labelCurScale"));
                Assert.False(app.Get<SKCanvasView>("xScaleCanvasView").IsVisible);
                Assert.False(app.Get<SKCanvasView>("yScaleCanvasView").IsVisible);
                app.Tap("buttonScale");
                Assert.Equal("Enabled", app.Text("labelCurScale"));
                Assert.True(app.Get<SKCanvasView>("xScaleCanvasView").IsVisible);
                // Ticks every metre and labels every 5 m: offset 5 is at x 475.
                var ruler = Picture(app, "xScaleCanvasView");
                // Offset 5 is at (5 + 20) x 19 = 475 and offset 1 at (1 + 20) x 19 = 399, so row
                // 38 must be inked at both the labelled and the plain metre tick.
                Assert.True(Dark(ruler.GetPixel(475, 38)));
                Assert.True(Dark(ruler.GetPixel(399, 38)));
            }
        }

        [Fact]
        public void ZoomPanResetLockAndPause()
        {
            using (var app = Section())
            {
                var plain = Ink(Picture(app), 380);
                Gesture(app, 2, 100);
                // Zoomed 2x about the middle and moved 100 px right: offset 0 is now at x 480.
                Assert.Equal(2, Ink(Picture(app), 480).Count);
                // Zoom 2 also doubles the vertical scale, so the 42 px gap becomes about 84 px.
                Near(2 * 42, Ink(Picture(app), 480)[1] - Ink(Picture(app), 480)[0]);
                Assert.Equal(SKColors.Blue, Picture(app, "xScaleCanvasView").GetPixel(480, 20));
                app.Tap("buttonCrossSectionCenter");
                // Reset must give back exactly the unzoomed, unpanned rows.
                Assert.Equal(plain, Ink(Picture(app), 380));

                Gesture(app, 2);
                app.Tap("buttonCrossSectionLock");
                var locked = Ink(Picture(app), 380);
                Gesture(app, 3, 200);
                // While locked, a later pinch and pan must leave the picture unchanged.
                Assert.Equal(locked, Ink(Picture(app), 380));
                app.Tap("buttonCrossSectionCenter");
                Assert.Equal("Error: The cross-section cannot be reset when it is locked", app.Dialogs.Last());
                app.Gps(Lat, Lng);
                // A new fix while locked redraws the same view.
                Assert.Equal(locked, Ink(Picture(app), 380));
                app.Tap("buttonCrossSectionLock");
                app.Tap("buttonCrossSectionCenter");

                app.Tap("buttonCrossSectionPause");
                app.Type("entryDistance", "10");
                app.Gps(Lat, Lng);
                // While paused, neither the 10 m width nor a new fix changes the picture.
                Assert.Equal(plain, Ink(Picture(app), 380));
                app.Tap("buttonCrossSectionPause");
                app.Gps(Lat, Lng);
                // After unpausing, the next fix draws the 10 m width, so column 40 again crosses
                // OGL once, as in the width test.
                Assert.Single(Ink(Picture(app), 40));
            }
        }

        [Fact]
        public void ElevationSegmentEntryAndTheElevationUpgradePrompt()
        {
            using (var app = Section())
            {
                app.Type("entryElevation", "5");
                Assert.Equal("Notice: Elevation will try to get as close to 5 segment size as possible", app.Dialogs.Last());
                Assert.Equal(5.0, CrossSettings.Current.GetValueOrDefault("elevationSegment", 0.0));
                app.Type("entryElevation", "five");
                Assert.Equal("Notice: That distance was not recognised", app.Dialogs.Last());
                // An unrecognised distance resets the entry and the stored segment to 1.
                Assert.Equal("1", app.Text("entryElevation"));
                Assert.Equal(1.0, CrossSettings.Current.GetValueOrDefault("elevationSegment", 0.0));
                app.Tap("buttonCrossSectionElevation");
                // No answer is queued, so this prompt is answered with cancel.
                Assert.Equal("This feature is not available in the demo, would you like to upgrade?", app.Dialogs.Last());
            }
        }

        [Fact]
        public void LineColoursFromBothPickersDrawTheProfilesAndAreRestored()
        {
            using (var app = Section())
            {
                app.Tap("buttonLinesPick");
                // Child 3 of a row is its colour button; row 2 is Proposed.
                Row(app, 2, 3).SendClicked();
                Assert.True(app.Get<Grid>("gridSimpleColorPicker").IsVisible);
                var presets = (Grid)((StackLayout)app.Get<Grid>("gridSimpleColorPicker").Children[0]).Children[1];
                ((Button)presets.Children[1]).SendClicked();   // red
                // Picking a preset closes the simple picker and brings the lines list back.
                Assert.True(app.Get<StackLayout>("gridLinesList").IsVisible);

                Row(app, 1, 3).SendClicked();
                app.Tap("buttonMoreColors");
                app.Get<Slider>("sliderB").Value = 200;
                app.Get<Slider>("sliderG").Value = 120.6;
                // The slider value 120.6 is rounded to 121 in the entry, which is 0x79 in the hex:
                // R 0, G 0x79, B 200 = 0xC8.
                Assert.Equal("121", app.Text("entryG"));
                Assert.Equal("#0079C8", app.Text("entryHex"));
                app.Type("entryR", "300");
                // An entry above 255 is clamped, and the slider follows it.
                Assert.Equal("255", app.Text("entryR"));
                Assert.Equal(255, app.Get<Slider>("sliderR").Value);
                app.Type("entryG", "abc");
                // Text that is not a number sets G to 0, which gives #FF00C8 with the current R
                // 255 and B 200.
                Assert.Equal("#FF00C8", app.Text("entryHex"));
                // A hex entry sets all three channels at once, replacing the values from the
                // sliders and entries.
                app.Type("entryHex", "#00A0C8");
                app.Tap("buttonColorSelect");
                Row(app, 0, 1).SendClicked();
                app.Tap("buttonMoreColors");
                app.Type("entryHex", "#808080");
                app.Tap("buttonColorSelect");
                Assert.Equal(Color.FromHex("#808080"), Row(app, 0, 1).BackgroundColor);
                app.Tap("buttonConfirmLine");
                // The colours are saved per file only when the lines are confirmed.
                Assert.Equal("#FF0000", CrossSettings.Current.GetValueOrDefault("LineColorProposed", ""));
                Assert.Equal("#00A0C8", CrossSettings.Current.GetValueOrDefault("LineColorOGL", ""));

                app.Gps(Lat, Lng);
                var picture = Picture(app);
                var centre = Ink(picture, 380);
                // centre[0] is the upper crossing, the higher Proposed level 23.875, so it must be
                // red; the lower one is OGL in 0xA0 = 160, 0xC8 = 200.
                Assert.Equal(new SKColor(255, 0, 0), picture.GetPixel(380, centre[0]));
                Assert.Equal(new SKColor(0, 160, 200), picture.GetPixel(380, centre[1]));

                // Start reloads the settings file, so the restart must show the saved colours on
                // the same rows. The queued "Yes" goes to the first dialog the restart raises.
                app.Start("Yes");
                app.Tap("buttonLinesPick");
                Assert.Equal(Color.FromHex("#FF0000"), Row(app, 2, 3).BackgroundColor);
                Assert.Equal(Color.FromHex("#00A0C8"), Row(app, 1, 3).BackgroundColor);
            }
        }
    }
}
