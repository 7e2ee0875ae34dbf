/*
 * Sizes the map's scale bar, restores the saved project and draws its KML pins and line sets on
 * the Google map, and moves the map to a chainage and offset, an easting and northing, a latitude
 * and longitude, or a postcode. State is shared through alignmentWorkspace, the settings store,
 * mapLineList, crossSectionLineList and two dictionaries of loaded lines. loadCurProject reads the
 * saved names and fills the two line lists before calling initialMapLines and initialCrossLines,
 * which load the KML file for each name. Work off the main thread posts its map and UI changes
 * back through Device.BeginInvokeOnMainThread. A move to a typed location also turns off map
 * scrolling and saves that choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.GoogleMaps;

using static AlignmentViewer.workspace.dataTypes;
using nrgFileRead;

using SkiaSharp.Views.Forms;
using SkiaSharp;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Runtime.Versioning;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shows the scale bar only when it is enabled and the map is visible, and otherwise hides
        /// its five parts. It sizes the bar so it stands for a round distance on the current map.
        /// </summary>
        private void getRadius()
        {
            if (alignmentWorkspace.scaleBar == true && mapObject.IsVisible==true)
            {
                frameScale.IsVisible = true;
                labelScale.IsVisible = true;
                frameScaleLeft.IsVisible = true;
                frameScaleRight.IsVisible = true;
                frameScaleCenter.IsVisible = true;
            frameScale.WidthRequest = alignmentWorkspace.widthScale;
            double metersDist;
            double rad;
                // The visible radius is divided by half the map's diagonal, in view units, to get
                // metres per unit. Multiplying by 100 gives the ground distance covered by 100
                // units.
                metersDist = mapObject.VisibleRegion.Radius.Meters;
                rad = Math.Sqrt(mapObject.Height * mapObject.Height + mapObject.Width * mapObject.Width);
                rad = rad / 2.0;
                // Any value other than "Metric" or "Imperial" leaves the bar at its unscaled width
                // from above, with its old label text.
                if (labelCurScaleUnits.Text == "Metric")
                {
                    double rad10;
                    rad10 = (metersDist / rad) * 100;
                    double fitRad10 = 0.0;
                    // Rounds to one significant digit at the value's power of ten. For example,
                    // rad10 = 3456 is at least 1000, so Math.Round(3.456) = 3 gives 3000.
                    // Math.Round rounds midpoints to even, so 250 becomes 200 and 350 becomes 400.
                    // Below 0.5 the result is 0, which gives a zero-width bar.
                    if (rad10 >= 1000000)
                    {
                        fitRad10 = (Math.Round(rad10 / 1000000.0, 0)) * 1000000.0;
                    }
                    else if (rad10 >= 100000)
                    {
                        fitRad10 = (Math.Round(rad10 / 100000.0, 0)) * 100000.0;
                    }
                    else if (rad10 >= 10000)
                    {
                        fitRad10 = (Math.Round(rad10 / 10000.0, 0)) * 10000.0;
                    }
                    else if (rad10 >= 1000)
                    {
                        fitRad10 = (Math.Round(rad10 / 1000.0, 0)) * 1000.0;
                    }
                    else if (rad10 >= 100)
                    {
                        fitRad10 = (Math.Round(rad10 / 100.0,0)) * 100.0;
                    }
                    else if (rad10 >= 10)
                    {
                        fitRad10 = (Math.Round(rad10 / 10.0, 0)) * 10.0;
                    }
                    else
                    {
                        fitRad10 = (Math.Round(rad10 / 1.0, 0)) * 1.0;
                    }
                    // The bar is scaled by the same ratio the distance was rounded by. For 3000 /
                    // 3456 ≈ 0.868, the bar is drawn at 86.8% of widthScale and labelled "3km".
                    double scaleSF = fitRad10 / rad10;
                    frameScale.WidthRequest = alignmentWorkspace.widthScale * scaleSF;
                    if (fitRad10 >= 1000)
                    {
                        labelScale.Text = ((fitRad10 / 1000)).ToString()+"km";
                    }
                    else
                    {
                        labelScale.Text = ((fitRad10)).ToString() + "m";
                    }
                }
                else if (labelCurScaleUnits.Text == "Imperial")
                {
                    double rad10 = 0.0;
                    double miles = (mapObject.VisibleRegion.Radius.Miles / rad) * 100;
                    double feet = 0.0;
                    // Distances under one mile are shown in feet (5280 per mile), and longer ones
                    // in miles, each with its own rounding ladder.
                    if (miles < 1) {
                        feet = miles * 5280.0;
                        rad10 = feet;
                        double fitRad10 = 0.0;
                        // Feet here are always below 5280, so this tier only covers 5000 to 5280
                        // and always rounds to 5000. For example, 5200 ft is labelled "5000ft".
                        if (rad10 >= 5000)
                        {
                            fitRad10 = (Math.Round(rad10 / 5000.0, 0)) * 5000.0;
                        }
                        else if (rad10 >= 1000)
                        {
                            fitRad10 = (Math.Round(rad10 / 1000.0, 0)) * 1000.0;
                        }
                        else if (rad10 >= 100)
                        {
                            fitRad10 = (Math.Round(rad10 / 100.0, 0)) * 100.0;
                        }
                        else if (rad10 >= 10)
                        {
                            fitRad10 = (Math.Round(rad10 / 10.0, 0)) * 10.0;
                        }
                        else
                        {
                            fitRad10 = (Math.Round(rad10 / 1.0, 0)) * 1.0;
                        }
                        double scaleSF = fitRad10 / rad10;
                        frameScale.WidthRequest = alignmentWorkspace.widthScale * scaleSF;
                        labelScale.Text = ((fitRad10)).ToString() + "ft";
                    } else if (miles >= 1) {
                        rad10 = miles;
                        double fitRad10 = 0.0;
                        if (rad10 >= 1000)
                        {
                            fitRad10 = (Math.Round(rad10 / 1000.0, 0)) * 1000.0;
                        }
                        else if (rad10 >= 100)
                        {
                            fitRad10 = (Math.Round(rad10 / 100.0, 0)) * 100.0;
                        }
                        else if (rad10 >= 10)
                        {
                            fitRad10 = (Math.Round(rad10 / 10.0, 0)) * 10.0;
                        }
                        else
                        {
                            fitRad10 = (Math.Round(rad10 / 1.0, 0)) * 1.0;
                        }
                        double scaleSF = fitRad10 / rad10;
                        frameScale.WidthRequest = alignmentWorkspace.widthScale * scaleSF;
                        labelScale.Text = ((fitRad10)).ToString() + "mi";
                    }

                }
            }
            else
            {
                frameScale.IsVisible = false;
                labelScale.IsVisible = false;
                frameScaleLeft.IsVisible = false;
                frameScaleRight.IsVisible = false;
                frameScaleCenter.IsVisible = false;
            }
        }
        /// <summary>
        /// Restores the alignment, pins and line files named in settings for the current folder.
        /// Each load that fails shows an alert and resets its setting to "None Found", so the next
        /// start skips that file instead of failing again.
        /// </summary>
        private void loadCurProject()
        {
            // Runs before the folder is listed, so the file list reflects whatever overwriteFile
            // writes.
            App.SetupFiles.overwriteFile();
            List<string> fileList = nrgFileRead.reader.listFiles(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder+"/");
            labelCurProject.Text = alignmentWorkspace.currentFolder;
            alignmentWorkspace.currentAlignment = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("currentAlignment", "None Found");
            if (alignmentWorkspace.currentAlignment == "None Found")
            {
                setupAlignment(fileList, false);
            }
            else
            {
                try { setupAlignment(fileList, true); }
                catch {
                    // The alert is not awaited, so loading carries on while it is shown.
                    DisplayAlert("Error", "Failed to load alignment: " + alignmentWorkspace.currentAlignment, "Ok");
                    alignmentWorkspace.currentAlignment = "None Found";
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("currentAlignment", "None Found"); }
            }
            alignmentWorkspace.currentPins = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("currentPins", "None Found");
            if (alignmentWorkspace.currentPins == "None Found") { setupPins(fileList, false); }
            else
            {   try { setupPins(fileList, true); }
                catch {
                    DisplayAlert("Error", "Failed to load pin file: "+ alignmentWorkspace.currentPins, "Ok");
                    alignmentWorkspace.currentPins = "None Found";
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("currentPins", "None Found"); }
            }
            alignmentWorkspace.currentLines = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("currentLines", "None Found");
            if (alignmentWorkspace.currentLines == "None Found")
            {
                loadLines(fileList, false);
                // The lines picker list is built in every case, including after a failed load.
                setupLinesList(fileList);
            }
            else
            {
                try { loadLines(fileList, true); }
                catch {
                    DisplayAlert("Error", "Failed to load line files", "Ok");
                    alignmentWorkspace.currentLines = "None Found";
                    Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("currentLines", "None Found"); }
                setupLinesList(fileList);
            }
            // Both settings hold comma-separated line names. The loop stops one short of the last
            // piece, so a stored "a,b," gives the names a and b and drops the empty tail. A value
            // without a trailing comma loses its last name.
            string mapLineString = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("mapLineString", "none");
            string crossLineString = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("crossLineString", "none");
            if (mapLineString != "none")
            {
                string[] mapSplitString = mapLineString.Split(',');
                for (int i = 0; i < mapSplitString.Count() - 1; i++)
                {
                    mapLineList.Add(mapSplitString[i]);
                }
                // Runs only after mapLineList is filled, because initialMapLines iterates over it.
                initialMapLines();
            }
            if (crossLineString != "none")
            {
                string[] mapSplitString = crossLineString.Split(',');
                for (int i = 0; i < mapSplitString.Count() - 1; i++)
                {
                    crossSectionLineList.Add(mapSplitString[i]);
                }
                initialCrossLines();
                labelCrossSection.Text = "Disabled";
            }
        }
        /// <summary>
        /// Loads each listed line set from "&lt;name&gt;.kml" in the current folder, one after
        /// another, and silently skips names whose file is missing. The label is set only after
        /// every load has finished. It reads "Multiple Selected" for two or more names, the single
        /// name for one, and stays unchanged for none. Being async void, any exception it raises
        /// does not reach loadCurProject.
        /// </summary>
        private async void initialMapLines()
        {
            foreach (string itemLines in mapLineList)
            {
                if (nrgFileRead.reader.fileExists(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + itemLines + ".kml") == true)
                {
                    await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + itemLines + ".kml");
                }
            }
            if (mapLineList.Count() >= 2)
            {
                labelCurLines.Text = "Multiple Selected";
            }
            else if (mapLineList.Count == 1)
            {
                labelCurLines.Text = mapLineList[0];
            }
        }
        /// <summary>
        /// Same sequential KML loading as initialMapLines, for the cross-section list, with no
        /// label update.
        /// </summary>
        private async void initialCrossLines()
        {
            foreach (string itemLines in crossSectionLineList)
            {
                if (nrgFileRead.reader.fileExists(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + itemLines + ".kml") == true)
                {
                    await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + itemLines + ".kml");
                }
            }
        }
        /// <summary>
        /// The file is read here, so a missing or malformed file throws to the caller; its
        /// placemarks are read on a worker thread. Each pin is added to the map back on the main
        /// thread. The label holds a quoted pair, "name","description", with an empty pair of
        /// quotes when an element is absent.
        /// </summary>
        public void loadKmlPins(string filename)
        {
            // refreshUI posts its own work to the main thread, so this adds a second hop and
            // returns at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                refreshUI();
                return;
            });
            XNamespace nm = "http://www.opengis.net/kml/2.2";

            XDocument xmlDKml = XDocument.Load(@filename);
            // The placemark loop runs on a thread-pool thread after this method has returned.
            // Callers can't wait for the pins to appear.
            Task.Run(() =>
            {
                bool failed = false;
                foreach (XElement element in xmlDKml.Descendants(nm + "Placemark"))
                {
                    try
                    {
                        // Placemarks without a Point, such as lines or polygons, are skipped
                        // without error.
                        if (element.Elements(nm + "Point").Any())
                        {
                            Pin pin = new Pin();
                            if (element.Elements(nm + "name").Any())
                            {
                                pin.Label = ("\"" + element.Element(nm + "name").Value + "\"");
                            }
                            else
                            {
                                pin.Label = ("\"" + "" + "\"");
                            }
                            if (element.Elements(nm + "description").Any())
                            {
                                pin.Label += (",\"" + element.Element(nm + "description").Value + "\"");
                            }
                            else
                            {
                                pin.Label += (",\"" + "" + "\"");
                            }
                            // A Point with no coordinates element still adds a pin, left at its
                            // default position.
                            if (element.Element(nm + "Point").Elements(nm + "coordinates").Any())
                            {
                                // KML writes coordinates as longitude,latitude,altitude. Position
                                // takes latitude first, hence the swapped indices. The third value
                                // is kept as the pin's Tag; KML may leave it out, and then it is 0.
                                String[] splitCoords = element.Element(nm + "Point").Element(nm + "coordinates").Value.Split(',');
                                Position position = new Position(Convert.ToDouble(splitCoords[1], CultureInfo.InvariantCulture), Convert.ToDouble(splitCoords[0], CultureInfo.InvariantCulture));
                                pin.Position = position;
                                pin.Address = "";
                                pin.Tag = splitCoords.Length > 2 ? splitCoords[2] : "0";
                                pin.Flat = true;
                            }
                            Device.BeginInvokeOnMainThread(() => {
                                mapObject.Pins.Add(pin);
                                // currentPinId is changed only on the main thread, once per pin
                                // added from any file.
                                currentPinId++;
                            });
                        }
                    }
                    catch
                    {
                        // One bad placemark, such as non-numeric coordinates or fewer than two
                        // values, is skipped and the rest still load.
                        failed = true;
                    }
                }
                // One alert for the file, shown from the main thread.
                if (failed)
                {
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Failed to load the pin file", "Ok"));
                }
                return;
            }
            );
        }
        /// <summary>
        /// Draws one thin, unclickable polyline from a KML coordinate string. Tuples are separated
        /// by spaces, as "lon,lat[,alt]", and desc is kept as the Tag.
        /// </summary>
        public void placeLine(string coords, Color col, string desc)
        {
            string[] kmlCoords = coords.Split(' ');
            Polyline polyline = new Polyline();
            polyline.StrokeColor = col;
            polyline.Tag = desc;
            polyline.StrokeWidth = 0.6f;
            polyline.IsClickable = false;
            for (int coorValue = 0; coorValue < kmlCoords.Count(); coorValue++)
            {
                try
                {
                    // A tuple with no comma, including the empty entry left by a double space,
                    // throws at index 1 and is dropped in the catch below.
                    string[] splitCoords = kmlCoords[coorValue].Split(',');
                    double Xval;
                    // TryParse uses the current culture, and a value that fails to parse becomes
                    // 0. That point is still added rather than dropped.
                    double.TryParse(splitCoords[0], out Xval);
                    double Yval;
                    double.TryParse(splitCoords[1], out Yval);
                    // Latitude comes from the second value, so the arguments are swapped here.
                    polyline.Positions.Add(new Position(Yval, Xval));
                }
                catch
                {
                }
            }
            mapObject.Polylines.Add(polyline);
            return;
        }
        /// <summary>
        /// Returns the page to the plain map view on the main thread. It hides the selector, file
        /// and pin-edit panels, restores the toolbar buttons and icons, and unfocuses every picker
        /// so none stays open.
        /// </summary>
        private void refreshUI()
        {
            Device.BeginInvokeOnMainThread(() => {
                gridLinesSelector.IsVisible = false;
                gridFileContent.IsVisible = false;
                gridMapPanel.IsVisible = true;
                gridMain.IsVisible = true;
                buttonFile.IsVisible = true;
                buttonPinDropDown.IsVisible = true;
                gridEditPinPanel.IsVisible = false;
                gridPinButtonPanel.IsVisible = false;
                labelTextData.IsVisible = true;
                buttonNRGIcon.IsVisible = true;
                buttonFile.Image = "SettingsIcon.png";
                buttonLandscapeFile.Image = "SettingsIcon.png";
                buttonLandscapeChOff.IsVisible = true;
                buttonLandscapeEN.IsVisible = true;
                buttonLandscapeLL.IsVisible = true;
                buttonLandscapePcode.IsVisible = true;
                pickerCenter.Unfocus();
                pickerDecimalPlace.Unfocus();
                pickerFolder.Unfocus();
                pickerFontSize.Unfocus();
                pickerFormat.Unfocus();
                pickerInternational.Unfocus();
                pickerLines.Unfocus();
                pickerMapType.Unfocus();
                pickerNst.Unfocus();
                pickerOffset.Unfocus();
                pickerPins.Unfocus();
                pickerTransform.Unfocus();
                pickerUnits.Unfocus();
            });
        }
        /// <summary>
        /// Draws a named line set once and then stores a copy converted to grid coordinates.
        /// Polylines are created only for names in mapLineList that aren't in dictionaryLoadedLines
        /// yet. The method contains no await, so it runs to completion on the calling thread.
        /// </summary>
        private async Task placeLines(string name, List<Line> lines)
        {
            bool firstLine = true;
            // This loop marks whether the name has already been drawn, so it is not drawn twice.
            foreach (string key in dictionaryLoadedLines.Keys)
            {
                if (name == key)
                {
                    firstLine = false;
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                refreshUI();
                return;
            });
            // The single & evaluates both sides. The result is the same as && here, because both
            // sides are plain bools.
            if (mapLineList.Contains(name)&firstLine==true)
            {
                // dictionaryLoadedLines maps each name to the start and end of its run of polyline
                // indices. For example, with 3 polylines on the map, a first set of 2 lines gets
                // (3, 5), and a next set of 4 lines gets (5, 9).
                int start;
                if (dictionaryLoadedLines.Count() == 0)
                {
                    start = mapObject.Polylines.Count();
                }
                else
                {
                    start = dictionaryLoadedLines.Last().Value.Value;
                }
                dictionaryLoadedLines.Add(name, new KeyValuePair<int, int>(start, start + lines.Count()));
                for (int i = 0; i < lines.Count(); i++)
                {
                    Color lineColor = lines[i].style.col;
                    Polyline polyline = new Polyline();
                    polyline.StrokeColor = lineColor;
                    polyline.StrokeWidth = lines[i].style.width;
                    for (int j = 0; j < lines[i].coords.Count(); j++)
                    {
                        // x is used as latitude and y as longitude, so the positions are built
                        // before convertCoords overwrites them.
                        polyline.Positions.Add(new Position(lines[i].coords[j].x, lines[i].coords[j].y));
                    }
                    // Polylines are added later on the main thread, so the recorded index range
                    // exists before the polylines do.
                    Device.BeginInvokeOnMainThread(() => {
                        mapObject.Polylines.Add(polyline);
                    });
                }
            }
            // Runs even when nothing was drawn, so dictionaryLines is refreshed on every call. The
            // caller's list is changed in place.
            convertCoords(name,lines);
        }
        /// <summary>
        /// Replaces each coordinate's latitude and longitude in place with the Key and Value from
        /// ENLFromLatLongAlt under the workspace transformation, then stores the list under the
        /// name. An existing entry is replaced rather than duplicated. A list passed twice would be
        /// converted twice.
        /// </summary>
        public void convertCoords(string name, List<Line> lines)
        {
            foreach(Line line in lines)
            {
                foreach(Coord coord in line.coords)
                {
                    var result = alignmentWorkspace.helper.ENLFromLatLongAlt(coord.x, coord.y, 0.0, 0.0, 0.0, 0.0, alignmentWorkspace.transformation);
                    coord.x = result.Key;
                    coord.y = result.Value;
                }
            }
            if (dictionaryLines.ContainsKey(name))
            {
                dictionaryLines[name] = lines;
            }
            else
            {
                dictionaryLines.Add(name, lines);
            }
        }
        /// <summary>
        /// Treats x as latitude and y as longitude, so it needs a line that has not been through
        /// convertCoords.
        /// </summary>
        public void drawLine(Line line)
        {
            Polyline polyline = new Polyline();
            polyline.StrokeColor = line.style.col;
            polyline.StrokeWidth = line.style.width;
            polyline.IsClickable = false;
            polyline.Tag = line.desc;
            for (int j = 0; j < line.coords.Count(); j++)
            {
                polyline.Positions.Add(new Position(line.coords[j].x, line.coords[j].y));
            }
            mapObject.Polylines.Add(polyline);
        }
        /// <summary>
        /// Parses the chainage and offset fields, finds that point on the horizontal alignment and
        /// centres the map on it, 100 m across. Text that can't be parsed becomes 0 rather than an
        /// error.
        /// </summary>
        private void moveToChOff()
        {
            try
            {
                double Ch;
                if (entryCh.Text.StartsWith("0+"))
                {
                    // For example, "0+123" has no leading or trailing '+', so Trim leaves it.
                    // TrimStart('0') then gives "+123", which parses as 123.
                    double.TryParse(entryCh.Text.Trim('+').TrimStart('0'), out Ch);
                }
                else if (entryCh.Text.Contains('+'))
                {
                    // For example, "1+250" becomes "1250".
                    double.TryParse(entryCh.Text.Replace("+", ""), out Ch);
                }
                else
                {
                    double.TryParse(entryCh.Text, out Ch);
                }
                double Off;
                if (entryOff.Text.Contains(" Left"))
                {
                    // Stripping the spaces and the letters of "Left" leaves the number, which is
                    // negated. For example, "5.2 Left" gives -5.2, and a "Right" suffix keeps it
                    // positive.
                    double.TryParse(entryOff.Text.Replace(" ", "").Replace("L", "").Replace("e", "").Replace("f", "").Replace("t", ""), out Off);
                    Off = Off * (-1);
                }
                else if (entryOff.Text.Contains(" Right"))
                {
                    double.TryParse(entryOff.Text.Replace(" ", "").Replace("R", "").Replace("i", "").Replace("g", "").Replace("h", "").Replace("t", ""), out Off);
                }
                else
                {
                    double.TryParse(entryOff.Text, out Off);
                }
                // Throws when the chainage lies outside the alignment or none is loaded. The catch
                // uses currentAlignment to choose which message to show.
                nrgVector2 vec = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Ch, Off);
                // Key is taken as latitude and Value as longitude for the map position.
                KeyValuePair<double, double> geo = alignmentWorkspace.helper.LatLongAltFromENL(vec.X, vec.Y, 0.0, 0.0, 0.0, 0.0, alignmentWorkspace.transformation);
                Position position = new Position(geo.Key, geo.Value);
                mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)), true);
                alignmentWorkspace.devicePosition = position;
                mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                // Turning off map scrolling and saving it keeps the map on the chosen point rather
                // than the device location. The same steps appear in moveToEN and moveToLatLng.
                labelScrollMap.Text = "Disabled";
                alignmentWorkspace.scrollMap = false;
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("scrollMap", alignmentWorkspace.scrollMap);
            }
            catch
            {
                
                if(alignmentWorkspace.currentAlignment==null || alignmentWorkspace.currentAlignment=="None Found" || alignmentWorkspace.currentAlignment=="None Selected")
                {
                    DisplayAlert("Error", "You have not selected an Alignment String", "Ok");
                }
                else
                {
                    DisplayAlert("Error", "That "+ labelInternational.Text.ToLower() + " does not exist within the alignment", "Ok");
                }
            }
        }
        /// <summary>
        /// Text that isn't a number parses to 0, so the move still happens. The catch only handles
        /// exceptions, such as null entry text or a failing transformation.
        /// </summary>
        private void moveToEN()
        {
            try {
                double.TryParse(entryEast.Text.ToString(), out double easting);
                double.TryParse(entryNorth.Text.ToString(), out double northing);
                KeyValuePair<double, double> geo = alignmentWorkspace.helper.LatLongAltFromENL(easting, northing, 0.0, 0.0, 0.0, 0.0, alignmentWorkspace.transformation);
                Position position = new Position(geo.Key, geo.Value);
                mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)), true);
                alignmentWorkspace.devicePosition = position;
                mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                labelScrollMap.Text = "Disabled";
                alignmentWorkspace.scrollMap = false;
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("scrollMap", alignmentWorkspace.scrollMap);
            }
            catch
            {
                DisplayAlert("Error", "Could not find that location", "Ok");
            }
        }
        /// <summary>
        /// The map is centred on the typed latitude and longitude. As in moveToEN, text that isn't
        /// a number becomes 0 rather than an alert.
        /// </summary>
        private void moveToLatLng()
        {
            try
            {
                double.TryParse(entryLat.Text.ToString(), out double lat);
                double.TryParse(entryLong.Text.ToString(), out double lng);
                Position position = new Position(lat, lng);
                mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)), true);
                alignmentWorkspace.devicePosition = position;
                mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                labelScrollMap.Text = "Disabled";
                alignmentWorkspace.scrollMap = false;
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("scrollMap", alignmentWorkspace.scrollMap);
            }
            catch
            {
                DisplayAlert("Error", "Could not find that location", "Ok");
            }
        }
        /// <summary>
        /// Expects the lookup to return "lat,lng". Unlike the other moves, it uses a 200 m radius
        /// and leaves devicePosition and map scrolling unchanged.
        /// </summary>
        private async void moveToPCode()
        {
            try
            {
                string[] pCodeSplit = (await App.PostCodeSearch.getLocation(entryPcode.Text, entryCountryCode.Text)).Split(',');
                mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(pCodeSplit[0]), Convert.ToDouble(pCodeSplit[1])), Distance.FromMeters(200)), true);
            }
            catch
            {
                // A network failure, an empty result or a result missing its comma all end here.
                DisplayAlert("Error", "Error there was an issue with the connection or the address you entered", "Ok");
            }
        }
        public async void getPCode(double lat, double lng)
        {
            IEnumerable<Address> address;
            // The geolocator plugin has its own Position type, separate from the map's Position
            // alias, and its address lookup needs that type.
            var position = new Plugin.Geolocator.Abstractions.Position();
            position.Latitude = lat;
            position.Longitude = lng;
            var locator = Plugin.Geolocator.CrossGeolocator.Current;
            address = await locator.GetAddressesForPositionAsync(position);

            Device.BeginInvokeOnMainThread(() => {
            });
        }
        /// <summary>
        /// Switches layout only when the orientation differs from the stored flag, so repeated size
        /// passes in the same orientation do nothing. The page's width is compared with the new
        /// height, and a square size matches neither branch. curWidth and curHeight are recorded
        /// only on a switch.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (this.Width > height && alignmentWorkspace.landscape == false)
            {
                alignmentWorkspace.landscape = true;
                setLandscape();
                curWidth = this.Width;
                curHeight = this.Height;
            }
            else if (this.Width < height && alignmentWorkspace.landscape == true)
            {
                alignmentWorkspace.landscape = false;
                setPortrait();
                curWidth = this.Width;
                curHeight = this.Height;
            }
        }
    }
}
