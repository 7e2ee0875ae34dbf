/*
 * Drives the app through AppHarness with taps, typed entries, GPS fixes, camera moves and pin or
 * long-click events on the sample road. It then checks read-out labels, search entries, the camera
 * target, pins, alert dialogs, opened links and saved settings. Lat250/Lng250 and Lat400/Lng400
 * are positions the road reads as chainage 250 and 400, as the tests confirm. Centre formats the
 * camera target in the same six-decimal form as the labels, and CreatePin runs the pin panel steps
 * for whichever pin type is current.
 */
using System.Linq;
using Plugin.Settings;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// Position read-outs, search and go-to, postcodes, navigation and pins on the sample road Haul 2.nst.
    /// </summary>
    public class PositionJobTests
    {
        const double Lat250 = 53.13576589, Lng250 = -4.24964961;
        const double Lat400 = 53.13626408, Lng400 = -4.24760473;

        /// <summary>
        /// Six decimals match the lat/long read-outs, so text compares directly with label and pin
        /// strings.
        /// </summary>
        static string Centre(AppHarness app)
        {
            var target = app.Map.CameraPosition.Target;
            return target.Latitude.ToString("0.000000") + "," + target.Longitude.ToString("0.000000");
        }

        /// <summary>
        /// Fills X and Y for the current pin type and always uses the ID "P1". No note is typed.
        /// </summary>
        static void CreatePin(AppHarness app, string x, string y)
        {
            app.Tap("buttonPinDropDown");
            app.Tap("buttonPlacePin");
            app.Type("entryPinX", x);
            app.Type("entryPinY", y);
            app.Type("entryPinID", "P1");
            app.Tap("buttonCreatePin");
        }

        [Fact]
        public void GpsFixShowsTheReadOutsAndTheMapFollowsWhenScrollMapIsOn()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("menu2");
                app.Tap("buttonScrollMap");
                app.Tap("buttonFile");
                // The third argument is the fix accuracy, shown as "Acc: 4m".
                app.Gps(Lat250, Lng250, 4);
                Assert.Equal("Acc: 4m", app.Text("labelTextData"));
                // Chainage, easting and northing are whole metres, and lat/long have six decimals.
                Assert.Equal(new[] { "250", "250", "249603", "362210", "53.135766", "-4.249650" },
                    new[] { "labelCh", "labelLandCh", "labelEast", "labelNorth", "labelLat", "labelLong" }.Select(app.Text));
                // With scroll map turned on, each fix moves the camera to the fix.
                Assert.Equal("53.135766,-4.249650", Centre(app));

                app.Gps(Lat400, Lng400);
                Assert.Equal("400", app.Text("labelCh"));
                Assert.Equal("53.136264,-4.247605", Centre(app));

                // A fix off the road still gives a position, but chainage and offset show "????".
                app.Gps(53.1360, -4.2600);
                Assert.Equal("????", app.Text("labelCh"));
                Assert.Equal("????", app.Text("labelLandOff"));
            }
        }

        [Fact]
        public void ReadOutButtonsShowOnePanelAndThePostcodeInPortraitAndLandscape()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Gps(Lat250, Lng250);
                // Each read-out button shows its own panel and hides the others.
                app.Tap("buttonEN");
                Assert.True(app.Get<Grid>("gridENPanel").IsVisible);
                Assert.False(app.Get<Grid>("gridChainagePanel").IsVisible);
                app.Tap("buttonPcode");
                Assert.True(app.Get<Grid>("gridPcodePanel").IsVisible);
                Assert.Equal("LL55 1SH", app.Text("labelPcode"));

                // 800 × 400 is wider than tall, which switches to the landscape layout. Run
                // processes the work this queues.
                HeadlessPlatform.Layout(app.Page, 800, 400);
                app.Run();
                var gridMain = app.Get<Grid>("gridMain");
                var landscapeEN = app.Get<Grid>("gridLandscapeEN");
                // The landscape button adds its grid to gridMain and a second tap takes it out, so
                // it works as a toggle.
                app.Tap("buttonLandscapeEN");
                Assert.Contains(landscapeEN, gridMain.Children);
                Assert.False(app.Get<Grid>("gridLandscapePcode").IsVisible);
                // The landscape easting shows the same rounded value as the portrait read-out.
                Assert.Equal("249603", app.Text("labelLandEast"));
                app.Tap("buttonLandscapeEN");
                Assert.DoesNotContain(landscapeEN, gridMain.Children);
            }
        }

        [Fact]
        public void SearchReadOutsFollowTheMapCentre()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Tap("buttonSearchPanel");
                Assert.True(app.Get<Grid>("gridChainageSearch").IsVisible);
                // In the search panel, the entries follow camera moves, not GPS fixes.
                app.Camera(Lat250, Lng250);
                Assert.Equal(new[] { "250", "249603", "362210", "53.135766" },
                    new[] { "entryCh", "entryEast", "entryNorth", "entryLat" }.Select(app.Text));
                app.Camera(53.1360, -4.2600);
                Assert.Equal("????", app.Text("entryCh"));
                // Off the road the chainage is "????", but the easting is still worked out.
                Assert.Equal("248911", app.Text("entryEast"));
            }
        }

        [Fact]
        public void GoToChainageEastingNorthingAndLatitudeLongitudeMovesTheCamera()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Tap("buttonSearchPanel");
                // Chainage in the "0+400" form and the offset as a distance with a side.
                app.Type("entryCh", "0+400");
                app.Type("entryOff", "5 Right");
                app.Tap("buttonGotoSearch");
                Assert.Equal("53.136220,-4.247591", Centre(app));
                // A go-to turns scroll map off and saves that, so GPS fixes will not pull the
                // camera away.
                Assert.Equal("Disabled", app.Text("labelScrollMap"));
                Assert.False(CrossSettings.Current.GetValueOrDefault("scrollMap", true));

                // 9000 lies past the road's end, so the camera stays where it was and an alert is
                // shown.
                app.Type("entryCh", "9000");
                app.Tap("buttonGotoSearch");
                Assert.Equal("Error: That chainage does not exist within the alignment", app.Dialogs.Last());
                Assert.Equal("53.136220,-4.247591", Centre(app));

                app.Tap("buttonENSearch");
                app.Type("entryEast", "249603");
                app.Type("entryNorth", "362210");
                app.Tap("buttonGotoSearch");
                // Going to an E/N fills the chainage entry from that point.
                Assert.Equal("250", app.Text("entryCh"));

                app.Tap("buttonLatLongSearch");
                app.Type("entryLat", "53.13464401");
                app.Type("entryLong", "-4.25086814");
                app.Tap("buttonGotoSearch");
                Assert.Equal("53.134644,-4.250868", Centre(app));
                // The lat/long entered is the chainage 100 position, so the chainage entry reads
                // 100.
                Assert.Equal("100", app.Text("entryCh"));
            }
        }

        [Fact]
        public void GoToPostcodeNeedsACountryCodeAndAKnownPostcode()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Tap("buttonSearchPanel");
                app.Tap("buttonPcodeSearch");
                app.Type("entryPcode", "LL55 2AY");
                app.Tap("buttonGotoSearch");
                // Without a saved country code the postcode lookup stops at once.
                Assert.Equal("Error: Please enter a country code in the settings first", app.Dialogs.Last());

                app.Tap("buttonCountryCode");
                // Typing the code saves it straight away, with no confirm step.
                app.Type("entryCountryCode", "GB");
                Assert.Equal("GB", CrossSettings.Current.GetValueOrDefault("countryCode", ""));
                app.Tap("buttonGotoSearch");
                Assert.Equal("53.139300,-4.276800", Centre(app));

                app.Type("entryPcode", "ZZ9 9ZZ");
                // A postcode the lookup cannot place gives the connection alert and leaves the
                // camera where it was.
                app.Tap("buttonGotoSearch");
                Assert.Equal("Error: Error there was an issue with the connection or the address you entered", app.Dialogs.Last());
                Assert.Equal("53.139300,-4.276800", Centre(app));
            }
        }

        [Fact]
        public void NavigateOpensTheMapCentreInGoogleMaps()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Camera(Lat250, Lng250);
                app.Tap("buttonPinDropDown");
                app.Tap("buttonOpenMaps");
                // The link uses the camera target, not a GPS fix, in six-decimal form.
                Assert.Equal("google.navigation:q=53.135766,-4.249650", app.Opened.Last());
            }
        }

        [Fact]
        public void PinsAreCreatedByChainageEastingNorthingAndLatitudeLongitude()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Camera(Lat250, Lng250);
                app.Tap("buttonPinDropDown");
                app.Tap("buttonPlacePin");
                Assert.Equal("Chainage", app.Text("labelCurPinType"));
                // The X entry starts with the camera's chainage to four decimals. 249.9981 is just
                // short of 250 because the camera's lat/long is not exactly on chainage 250.
                Assert.Equal("249.9981", app.Text("entryPinX"));
                // A field that is not a number is not converted when the type changes.
                app.Type("entryPinX", "abc");
                app.Tap("buttonEN");
                Assert.Equal(("Chainage", "abc"), (app.Text("labelCurPinType"), app.Text("entryPinX")));
                // Back to the chainage type, because the failed switch left it on chainage.
                app.Tap("buttonChOff");
                app.Type("entryPinX", "400");
                app.Type("entryPinY", "5");
                app.Type("entryPinID", "P1");
                app.Type("entryPinNote", "kerb");
                app.Tap("buttonCreatePin");
                // Creating a pin closes the edit panel.
                Assert.False(app.Get<Grid>("gridEditPinPanel").IsVisible);

                app.Tap("buttonEN");
                CreatePin(app, "249603", "362210");
                app.Tap("buttonLatLong");
                CreatePin(app, "53.13464401", "-4.25086814");

                // The label is "ID,note", with "" for an empty note, and the address is lat,long.
                // The E/N pin lands a little off Lat250 because 249603,362210 are the rounded
                // read-outs.
                Assert.Equal(new[] { "P1,kerb|53.136220,-4.247591", "P1,\"\"|53.135763,-4.249647", "P1,\"\"|53.134644,-4.250868" },
                    app.Map.Pins.Select(p => p.Label + "|" + p.Address));
                Assert.Equal("53.136220", app.Map.Pins[0].Position.Latitude.ToString("0.000000"));

                // Edit opens any pin by its position, and Save replaces it.
                app.Map.SendPinClicked(app.Map.Pins[0]);
                app.Tap("buttonEditPin");
                // Edit fills the entries in the current lat/long type and relabels the create
                // button as Save.
                Assert.Equal(("53.136220", "-4.247591", "Save"), (app.Text("entryPinX"), app.Text("entryPinY"), app.Text("buttonCreatePin")));
                app.Type("entryPinX", "53.135000");
                app.Tap("buttonCreatePin");
                // The saved pin is taken out and added again at the end, so the order changes.
                Assert.Equal(new[] { "53.135763", "53.134644", "53.135000" }, app.Map.Pins.Select(p => p.Position.Latitude.ToString("0.000000")));
            }
        }

        [Fact]
        public void ChainagePinNeedsAnAlignment()
        {
            // Answering "No" at start leaves no alignment loaded, which the alert below confirms.
            using (var app = new AppHarness("No"))
            {
                app.Camera(Lat250, Lng250);
                CreatePin(app, "100", "0");
                Assert.Equal("Error: There are no alignment strings loaded", app.Dialogs.Last());
                Assert.Empty(app.Map.Pins);
            }
        }

        [Fact]
        public void SelectedPinShowsItsAddressInTheReadOutFormatAndIsDeletedOrCleared()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                app.Tap("buttonFile");
                app.Tap("buttonPinDropDown");
                app.Tap("buttonDeletePin");
                // Deleting with no pin selected gives an alert instead of removing anything.
                Assert.Equal("Error: There are no pins selected", app.Dialogs.Last());

                CreatePin(app, "100", "-2");
                CreatePin(app, "400", "0");
                var pin = app.Map.Pins[0];
                app.Map.SendPinClicked(pin);
                app.Run();
                // A selected pin's address is written in the current read-out format, here
                // chainage,offset.
                Assert.Equal("100,-2", pin.Address);
                Assert.True(app.Get<Button>("buttonEditPin").IsVisible);
                app.Tap("buttonEN");
                // Switching the read-out type rewrites the selected pin's address at once.
                Assert.Equal("249516,362089", pin.Address);
                app.Tap("buttonLatLong");
                Assert.Equal("53.134653,-4.250894", pin.Address);
                app.Tap("buttonSearchPanel");
                app.Tap("buttonChOffSearch");
                // The search panel's chainage/offset button changes the address as well.
                Assert.Equal("100,-2", pin.Address);
                app.Tap("buttonExitSearch");

                app.Tap("buttonDeletePin");
                // Only the selected pin, the chainage 100 one, is removed. The chainage 400 pin
                // stays.
                Assert.Equal("53.136264", app.Map.Pins.Single().Position.Latitude.ToString("0.000000"));
                app.Tap("buttonClearPins");
                Assert.Empty(app.Map.Pins);
                // Clearing also saves "None Found" as the current pins.
                Assert.Equal("None Found", CrossSettings.Current.GetValueOrDefault("currentPins", ""));
            }
        }

        [Fact]
        public void LongPressCyclesTheMapTypeWithoutSavingIt()
        {
            using (var app = AppHarness.WithSampleProject())
            {
                // Select is lazy, so the three long clicks only happen when Assert.Equal
                // enumerates types.
                var types = Enumerable.Range(0, 3).Select(i =>
                {
                    app.Map.SendMapLongClicked(new Position(Lat250, Lng250));
                    app.Run();
                    return app.Map.MapType + " " + app.Text("labelMapType");
                });
                // Each long click moves to the next map type, and the label names it.
                Assert.Equal(new[] { "Satellite Satellite Map", "Hybrid Hybrid Map", "Street Street Map" }, types);
                // The settings file written by the harness must have no mapType key.
                Assert.DoesNotContain("mapType", System.IO.File.ReadAllText(app.Data + ".settings"));
            }
        }
    }
}
