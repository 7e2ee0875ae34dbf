/*
 * Lists pin and transformation files for the user to pick from, loads the chosen ones, and keeps
 * the position, chainage and offset readouts on the main page in step with each GPS fix. setupPins
 * reads the selected pin file and turns each record into a map pin, converting easting/northing to
 * latitude/longitude through the current transformation. setupTransformation reads the chosen
 * transformation into the workspace, then has updateToNewTransformation recompute the displayed
 * eastings and northings. UpdatePosition writes each fix into fields and labels before calling
 * updateChainageAndOffset, which parses the latitude and longitude back out of those labels, so
 * the label writes must come first. The remaining methods build pins from entered values, format
 * chainage as "km+m", and apply font-size tiers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AlignmentViewer.workspace.dataTypes;
using Plugin.Settings;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using nrgFileRead;
using Xamarin.Forms.GoogleMaps;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System.IO;
using Position = Xamarin.Forms.GoogleMaps.Position;


namespace AlignmentViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Fills the pin picker from the given folder listing. When pinsExist is set and the saved
        /// name is in the list, it replaces every map pin with the contents of that file. The
        /// selection grid is made visible whatever the list holds.
        /// </summary>
        private void setupPins(List<string> files, bool pinsExist)
        {
            gridPinsSelection.IsVisible = true;


            //loads all of the known file types, filenames must have .kml, .txt or .gpf
            pickerPins.Items.Clear();
            foreach (string file in files)
            {
                
                // Extensions are matched without regard to case, so "a.kml" and "A.KML" are both
                // listed; files with any other extension are left out.
                if (file.ToUpper().EndsWith(".GPF") || file.ToUpper().EndsWith(".KML") || file.ToUpper().EndsWith(".TXT"))
                {
                    
                    // The picker holds bare file names, so alignmentWorkspace.currentPins must
                    // also be a bare name for the Contains check below to match.
                    pickerPins.Items.Add(Path.GetFileName(file));
                }
            }

            if (pickerPins.Items.Count > 0)
            {
                
                // Stays "None Selected" unless a saved pin file is requested and is still in the
                // folder.
                labelCurPins.Text = "None Selected";
                if (pinsExist)
                {
                    if (pickerPins.Items.Contains(alignmentWorkspace.currentPins))
                    {
                        labelCurPins.Text = alignmentWorkspace.currentPins;
                        
                        //checks file type and reads numbers from it as list of strings, pins saved as name,note,x,y,tags
                        if (alignmentWorkspace.currentPins.ToUpper().EndsWith(".GPF"))
                        {
                            // No separator is added between datapath and currentFolder, so
                            // datapath must already end with one.
                            List<string> PinList = alignmentWorkspace.Alignments.loadGPF(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignmentWorkspace.currentPins);
                            // Clearing the pins and the counter first makes the loaded file
                            // replace the existing pins rather than add to them; addPin then
                            // counts the pins back up.
                            mapObject.Pins.Clear();
                            currentPinId = 0;
                            for (int i = 0; i < PinList.Count; i++)
                            {

                                // Fields are name, note, easting, northing, then tags. For
                                // "P1,kerb,451234.5,210987.2,a,b" there are 6 fields, so tagAdd
                                // becomes ",a,b" and currentTagAmount becomes 1.
                                string[] lineSplit = PinList[i].Split(',');

                                if (lineSplit.Count() >= 5)
                                {
                                    string tagAdd = "";
                                    for (int j = 4; j < lineSplit.Count(); j++)
                                    {
                                        // Every tag gets a leading comma, so the pin's Tag string
                                        // starts with ",", the same form as the ",-999" tag the
                                        // create methods use.
                                        tagAdd = tagAdd + "," + lineSplit[j];
                                    }
                                    addPin(lineSplit[0], lineSplit[1], lineSplit[2], lineSplit[3], tagAdd);
                                    // This is overwritten for each line, so it ends up holding the
                                    // value from the last line that had five or more fields.
                                    currentTagAmount = lineSplit.Count() - 5;
                                }
                                else if (lineSplit.Count() == 4)
                                {

                                    // A four-field line is read as name, easting, northing, tag,
                                    // with an empty note. Lines with fewer than four fields
                                    // produce no pin.
                                    addPin(lineSplit[0], "", lineSplit[1], lineSplit[2], "," + lineSplit[3]);
                                }
                            }
                        }
                        else if (alignmentWorkspace.currentPins.ToUpper().EndsWith(".KML"))
                        {
                            mapObject.Pins.Clear();
                            currentPinId = 0;
                            // Reading and adding the KML placemarks is left to loadKmlPins, once
                            // the map has been cleared in the same way as for GPF.
                            loadKmlPins(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignmentWorkspace.currentPins);
                        }
                        else if (alignmentWorkspace.currentPins.ToUpper().EndsWith(".TXT"))
                        {
                            mapObject.Pins.Clear();
                            currentPinId = 0;
                            // Plain-text pin files are read by loadAsciiPins after the same reset.
                            loadAsciiPins(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignmentWorkspace.currentPins);
                        }
                    }
                }
            }
            else
            {
                // When the folder has no usable pin file, the map is emptied and the stored
                // setting is set to "None Found". The workspace field is set to null, so later
                // checks against it see no pin file.
                mapObject.Pins.Clear();
                currentPinId = 0;
                CrossSettings.Current.AddOrUpdateValue("currentPins", "None Found");
                alignmentWorkspace.currentPins = null;
                labelCurPins.Text = "None Found";
            }
        }

        /// <summary>
        /// Rebuilds the transformation picker. "Default (OSGB36)" is always its first entry and is
        /// the default label. A .DAT file is loaded only when transformationExists is set and the
        /// saved name is still present.
        /// </summary>
        private void setupTransformation(bool transformationExists)
        {



            pickerTransform.Items.Clear();
            // The folder test compares against datapath + "Transformation", so the folder listing
            // has to return full paths in that exact form.
            List<string> transformFolders = nrgFileRead.reader.listFolders(alignmentWorkspace.datapath);
            if (!transformFolders.Contains(alignmentWorkspace.datapath + "Transformation"))
            {
                // With no Transformation folder, only the default entry is offered and
                // alignmentWorkspace.transformation is left as it was.
                gridTransformationSelection.IsVisible = true;
                pickerTransform.Items.Add("Default (OSGB36)");
                labelCurTransformation.Text = "Default (OSGB36)";
            }
            else
            {
                gridTransformationSelection.IsVisible = true;
                
                // Files are listed from datapath + "Transformation/", and only those ending in
                // .DAT (in any case) are added to the picker.
                List<string> files = nrgFileRead.reader.listFiles(alignmentWorkspace.datapath + "Transformation/");
                pickerTransform.Items.Add("Default (OSGB36)");
                if (files.Count > 0)
                {
                    foreach (string file in files)
                    {
                        if (file.ToUpper().EndsWith(".DAT"))
                        {
                            pickerTransform.Items.Add(Path.GetFileName(file));
                        }
                    }
                    labelCurTransformation.Text = "Default (OSGB36)";
                }
                else
                {
                    labelCurTransformation.Text = "Default (OSGB36)";
                }
                if (transformationExists)
                {
                    if (pickerTransform.Items.Contains(alignmentWorkspace.currentTransformation))
                    {
                        labelCurTransformation.Text = alignmentWorkspace.currentTransformation;
                        
                        // The transformation has to be stored before updateToNewTransformation
                        // runs, because that method converts using
                        // alignmentWorkspace.transformation.
                        alignmentWorkspace.transformation = alignmentWorkspace.Alignments.ReadTransformation(alignmentWorkspace.datapath + "Transformation/" + alignmentWorkspace.currentTransformation);
                        updateToNewTransformation();
                    }
                }
            }
        }

        /// <summary>
        /// Geolocator position-changed handler. It updates the lat and lng fields, the readouts in
        /// both orientations, optionally the map camera and the cross section, and then the
        /// chainage and offset.
        /// </summary>
        private void UpdatePosition(object sender, PositionEventArgs e)
        {
            //updates position based on gps
            var newPosition = new Position(e.Position.Latitude, e.Position.Longitude);
            lat = newPosition.Latitude;
            lng = newPosition.Longitude;

            // Key is used as the easting and Value as the northing throughout this file.
            KeyValuePair<double, double> converted = alignmentWorkspace.helper.ENLFromLatLongAlt(lat, lng, 0, 0, 0, 0, alignmentWorkspace.transformation);

            
            // Accuracy is shown in metres on both the portrait and landscape panels.
            labelTextData.Text = "Acc: " + getDecimalDisplay(e.Position.Accuracy) + "m";
            labelLandAcc.Text = "Acc: " + getDecimalDisplay(e.Position.Accuracy) + "m";

            labelEast.Text = getDecimalDisplay(converted.Key);
            labelNorth.Text = getDecimalDisplay(converted.Value);

            // Landscape labels copy the portrait text so both layouts show the same formatted
            // values.
            labelLandEast.Text = labelEast.Text;
            labelLandNorth.Text = labelNorth.Text;

            labelLat.Text = lat.ToString("0.000000");
            labelLong.Text = lng.ToString("0.000000");

            labelLandLat.Text = labelLat.Text;
            LabelLandLng.Text = labelLong.Text;

            Position newCenter = new Position(lat, lng);

            

            // The map follows the device only when scrolling is enabled and no search panel is
            // open, so an open search result is not dragged away by a new fix.
            if (alignmentWorkspace.scrollMap && !gridChainageSearch.IsVisible && !gridENSearch.IsVisible && !gridLatLongSearch.IsVisible && !gridPcodeSearch.IsVisible)
            {
                // VisibleRegion can be null before the map has a region, so this step is skipped
                // until it has one. Reusing its radius keeps the user's current zoom.
                if (mapObject.VisibleRegion != null)
                {
                    mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(newCenter, mapObject.VisibleRegion.Radius));
                    alignmentWorkspace.devicePosition = newCenter;
                    // The initial camera is kept at the latest device position so a rebuilt map
                    // opens there.
                    mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                    getRadius();
                }
            }

            // The cross section is redrawn only while it is shown, drawing is allowed and the
            // search menu is hidden. Any exception from the redraw is caught here so the chainage
            // update below still runs.
            if (gridCrossection.IsVisible && canDraw && !gridSearchMenu.IsVisible)
            {
                try
                {
                    createIntersection();
                }
                catch
                {
                    
                }
            }

            // Must follow the label writes above, because it parses labelLat and labelLong rather
            // than using the lat and lng fields.
            updateChainageAndOffset();



            // On the first fix the map is centred on a fixed 200 m radius and camera zoom 15,
            // without reading VisibleRegion. firstRun is then cleared so this runs once.
            if (firstRun)
            {
                labelEast.Text = getDecimalDisplay(converted.Key);
                labelNorth.Text = getDecimalDisplay(converted.Value);

                labelLandEast.Text = labelEast.Text;
                labelLandNorth.Text = labelNorth.Text;

                labelLat.Text = lat.ToString("0.000000");
                labelLong.Text = lng.ToString("0.000000");

                labelLandLat.Text = labelLat.Text;
                LabelLandLng.Text = labelLong.Text;

                if (alignmentWorkspace.scrollMap && !gridChainageSearch.IsVisible && !gridENSearch.IsVisible && !gridLatLongSearch.IsVisible && !gridPcodeSearch.IsVisible)
                {
                    Position deviceCor = new Position(lat, lng);
                    mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(deviceCor, Distance.FromMeters(200)));
                    alignmentWorkspace.devicePosition = deviceCor;
                    mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(alignmentWorkspace.devicePosition, 15);

                }
                firstRun = false;

            }


        }

        /// <summary>
        /// Recomputes easting and northing from the latitude and longitude currently shown, which
        /// were rounded to six decimals, so a transformation change applies without waiting for a
        /// new fix. A label that does not parse gives 0.
        /// </summary>
        private void updateToNewTransformation()
        {
            double.TryParse(labelLat.Text.ToString(), out double xCor);
            double.TryParse(labelLong.Text.ToString(), out double yCor);

            KeyValuePair<double, double> converted = alignmentWorkspace.helper.ENLFromLatLongAlt(xCor, yCor, 0, 0, 0, 0, alignmentWorkspace.transformation);

            

            labelLandEast.Text = getDecimalDisplay(converted.Key);
            labelLandNorth.Text = getDecimalDisplay(converted.Value);


            labelEast.Text = getDecimalDisplay(converted.Key);
            labelNorth.Text = getDecimalDisplay(converted.Value);

            // The easting/northing search entries are overwritten too, so they show the device
            // position under the new transformation.
            entryEast.Text = getDecimalDisplay(converted.Key);
            entryNorth.Text = getDecimalDisplay(converted.Value);

            if (mapObject.SelectedPin != null)
            {
                // The selected pin's address is redone as easting/northing only while one of the
                // easting/northing panels is visible.
                if (gridENPanel.IsVisible || gridENSearch.IsVisible || gridLandscapeEN.IsVisible)
                {
                    changePinAddres("Easting Northing");
                }
            }
            // Chainage and offset depend on the easting/northing, so they are refreshed after the
            // change.
            updateChainageAndOffset();
        }

        /// <summary>
        /// Builds a pin from easting/northing text, as read from pin files. The text is parsed with
        /// the invariant culture, so '.' is always the decimal point; text that does not parse
        /// gives 0. The values are then converted to latitude/longitude with the current
        /// transformation.
        /// </summary>
        private void addPin(string name, string note, string x, string y, string tag)
        {
            double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out double xCor);
            double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out double yCor);

            string pinName = "";

            KeyValuePair<double, double> converted = alignmentWorkspace.helper.LatLongAltFromENL(xCor, yCor, 0, 0, 0, 0, alignmentWorkspace.transformation);

            
            // The label is always "name,note", with an empty part written as two double quotes.
            // For example, name "" and note "kerb" give "",kerb, and both empty give "","".
            if (name == "" && note == "")
            {
                pinName = "\"\",\"\"";
            }
            else if (name == "")
            {
                pinName = "\"\"," + note;
            }
            else if (note == "")
            {
                pinName = name + ",\"\"";
            }
            else
            {
                pinName = name + "," + note;
            }

            // The address holds latitude and longitude, each to six decimals, separated by a
            // comma.
            string latLong = converted.Key.ToString("0.000000") + "," + converted.Value.ToString("0.000000");
            Pin pin1 = new Pin()
            {
                Type = PinType.Generic,
                Label = pinName,
                Address = latLong,
                Position = new Position(converted.Key, converted.Value),
                Tag = tag
            };

            


            
            mapObject.Pins.Add(pin1);
            // Counts pins added since the last reset. It is not stored on the pin itself.
            currentPinId += 1;

        }

        /// <summary>
        /// Places a pin from chainage (x) and offset (y) measured along the loaded horizontal
        /// alignment. It needs an alignment, and x and y are parsed in the current culture.
        /// </summary>
        private void createInternationalPin(string name, string note, string x, string y, string tag)
        {

            // null, "None Selected" and "None Found" all mean no alignment is loaded, and in that
            // case no pin is created.
            if (alignmentWorkspace.currentAlignment == null || alignmentWorkspace.currentAlignment == "None Selected" || alignmentWorkspace.currentAlignment == "None Found")
            {
                DisplayAlert("Error", "There are no alignment strings loaded", "Ok");
            }
            else
            {
                double.TryParse(x, out double ch);
                double.TryParse(y, out double off);
                // Turns chainage and offset into easting/northing on the alignment, which are then
                // converted to latitude/longitude further down.
                nrgVector2 intCoords = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(ch, off);

                

                // Only leading and trailing commas are removed, so ",kerb," becomes "kerb". Commas
                // inside the text are kept and would add fields to the comma-separated label.
                name = name.Trim(',');
                note = note.Trim(',');

                string pinTag = "";
                if (tag == "")
                {
                    // An empty tag is stored as ",-999", in the same leading-comma form as tags
                    // read from files.
                    pinTag = ",-999";
                }

                string pinName = "";

                
                // Same label rule as addPin: an empty name or note is written as "".
                if (name == "" && note == "")
                {
                    pinName = "\"\",\"\"";
                }
                else if (name == "")
                {
                    pinName = "\"\"," + note;
                }
                else if (note == "")
                {
                    pinName = name + ",\"\"";
                }
                else
                {
                    pinName = name + "," + note;
                }

                // The pin is positioned in latitude/longitude, converted from the alignment's
                // easting/northing with the current transformation.
                KeyValuePair<double, double> converted = alignmentWorkspace.helper.LatLongAltFromENL(intCoords.X, intCoords.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);


                string latLong = converted.Key.ToString("0.000000") + "," + converted.Value.ToString("0.000000");
                Position tempPosition = new Position(converted.Key, converted.Value);
                Pin pin1 = new Pin()
                {
                    Type = PinType.Generic,
                    Label = pinName,
                    Address = latLong,
                    Position = tempPosition,
                    Tag = pinTag
                };




                mapObject.Pins.Add(pin1);
                currentPinId += 1;
            }

        }

        /// <summary>
        /// Places a pin from entered easting (x) and northing (y), parsed in the current culture,
        /// and converts them to latitude/longitude with the current transformation.
        /// </summary>
        private void createEastingNorthingPin(string name, string note, string x, string y, string tag)
        {
            double.TryParse(x, out double xCor);
            double.TryParse(y, out double yCor);

            name = name.Trim(',');
            note = note.Trim(',');

            KeyValuePair<double, double> converted = alignmentWorkspace.helper.LatLongAltFromENL(xCor, yCor, 0, 0, 0, 0, alignmentWorkspace.transformation);


            string pinTag = "";
            // An empty tag becomes ",-999", matching the other creation methods.
            if (tag == "")
            {
                pinTag = ",-999";
            }

            string pinName = "";

            // Label built as in addPin, after commas have been trimmed from the ends of the name
            // and note.
            if (name == "" && note == "")
            {
                pinName = "\"\",\"\"";
            }
            else if (name == "")
            {
                pinName = "\"\"," + note;
            }
            else if (note == "")
            {
                pinName = name + ",\"\"";
            }
            else
            {
                pinName = name + "," + note;
            }

            // The pin stores the converted latitude/longitude, not the entered easting/northing.
            Position tempPosition = new Position(converted.Key, converted.Value);
            string latLong = converted.Key.ToString("0.000000") + "," + converted.Value.ToString("0.000000");
            Pin pin1 = new Pin()
            {
                Type = PinType.Generic,
                Label = pinName,
                Address = latLong,
                Position = tempPosition,
                Tag = pinTag
            };

            

            mapObject.Pins.Add(pin1);
            currentPinId += 1;
        }

        /// <summary>
        /// Places a pin directly from latitude (x) and longitude (y). No transformation is applied,
        /// so the position is exactly as entered.
        /// </summary>
        private void createLatitudeLongitudePin(string name, string note, string x, string y, string tag)
        {
            double.TryParse(x, out double xCor);
            double.TryParse(y, out double yCor);



            string pinTag = "";
            if (tag == "")
            {
                pinTag = ",-999";
            }

            string pinName = "";
            name = name.Trim(',');
            note = note.Trim(',');

            // Same "name,note" label rule as the other pin builders.
            if (name == "" && note == "")
            {
                pinName = "\"\",\"\"";
            }
            else if (name == "")
            {
                pinName = "\"\"," + note;
            }
            else if (note == "")
            {
                pinName = name + ",\"\"";
            }
            else
            {
                pinName = name + "," + note;
            }

            Position tempPosition = new Position(xCor, yCor);
            // The address uses the parsed values to six decimals, so input that does not parse
            // shows 0.000000.
            string latLong = xCor.ToString("0.000000") + "," + yCor.ToString("0.000000");
            Pin pin1 = new Pin()
            {
                Type = PinType.Generic,
                Label = pinName,
                Address = latLong,
                Position = tempPosition,
                Tag = pinTag

            };

            


            mapObject.Pins.Add(pin1);
            currentPinId += 1;
        }


        /// <summary>
        /// Converts the latitude and longitude shown on screen to easting/northing and projects
        /// that point onto the horizontal alignment. The chainage and offset labels are filled from
        /// the result, or "????" when there is no alignment or no projection.
        /// </summary>
        private void updateChainageAndOffset()
        {
            double.TryParse(labelLat.Text, out double lat);
            double.TryParse(labelLong.Text, out double lng);

            KeyValuePair<double, double> converted = alignmentWorkspace.helper.ENLFromLatLongAlt(lat, lng, 0, 0, 0, 0, alignmentWorkspace.transformation);

            nrgVector2 currentPos = new nrgVector2() { X = converted.Key, Y = converted.Value };

            nrgAlignmentVector5 rV5 = new nrgAlignmentVector5();
            // rV5 is filled by reference with the chainage and offset of the point relative to the
            // alignment.
            alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(currentPos, ref rV5);

            if (alignmentWorkspace.currentAlignment == null)
            {
                labelCh.Text = "????";
                labelOff.Text = "????";
            }
            else if (rV5.chainage == 0 && rV5.offset == 0)
            {
                try
                {
                    bool foundChainage = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(currentPos, ref rV5);
                    if (!foundChainage)
                    {
                        labelCh.Text = "????";
                        labelOff.Text = "????";
                    } else
                    {
                        // In this branch km+m formatting is used only from 1000 upward; below that
                        // the plain decimal is shown.
                        if (rV5.chainage >= 1000 && alignmentWorkspace.chainageFormat == true)
                        {
                            string ch = getDecimalDisplay(rV5.chainage);
                            labelCh.Text = setChainage(ch);
                        }
                        else
                        {
                            labelCh.Text = getDecimalDisplay(rV5.chainage);
                        }
                        // With "-/+" the offset keeps its sign. Otherwise the absolute value is
                        // shown with a side: -2.5 becomes "2.5 Left", and 0 or any positive value
                        // gets "Right".
                        if (alignmentWorkspace.offsetDisplay == "-/+")
                        {
                            labelOff.Text = getDecimalDisplay(rV5.offset);
                        }
                        else
                        {
                            if(rV5.offset < 0)
                            {
                                labelOff.Text = getDecimalDisplay(Math.Abs(rV5.offset)) + " Left";
                            } else
                            {
                                labelOff.Text = getDecimalDisplay(Math.Abs(rV5.offset)) + " Right";
                            }
                        }

                    }
                }
                catch
                {
                    // Any exception from the projection leaves both readouts as "????".
                    labelCh.Text = "????";
                    labelOff.Text = "????";
                }

            }
            else
            {

                // Here the km+m format is applied whenever it is enabled, at any chainage.
                if (alignmentWorkspace.chainageFormat == true)
                {
                    string ch = getDecimalDisplay(rV5.chainage);
                    labelCh.Text = setChainage(ch);
                }
                else
                {
                    labelCh.Text = getDecimalDisplay(rV5.chainage);
                }
                if (alignmentWorkspace.offsetDisplay == "-/+")
                {
                    labelOff.Text = getDecimalDisplay(rV5.offset);
                }
                else
                {
                    if(rV5.offset < 0)
                    {
                        labelOff.Text = getDecimalDisplay(Math.Abs(rV5.offset)) + " Left";
                    } else
                    {
                        labelOff.Text = getDecimalDisplay(Math.Abs(rV5.offset)) + " Right";
                    }
                }
            }

            // The landscape readouts copy the portrait text, including the heading labels for the
            // start values.
            labelLandCh.Text = labelCh.Text;
            labelLandOff.Text = labelOff.Text;
            labelLandChStart.Text = labelChStart.Text;
            labelLandOffStart.Text = labelOffStart.Text;



        }

        /// <summary>
        /// Inserts "+" before the last three digits of the whole-number part and keeps any fraction
        /// unchanged. For "12345.67" the whole part "12345" splits into "12" and "345", giving
        /// "12+345.67". "845.20" becomes "0+845.20", "1200" becomes "1+200", and "50" becomes
        /// "0+50".
        /// </summary>
        private string setChainage(string ch)
        {
            string retCh = "";
            if (ch.Contains("."))
            {
                // Only the parts before and after the first '.' are used, and the fraction is
                // copied as is.
                string[] tempChSplit = ch.Split('.');
                if (tempChSplit[0].Count() > 3)
                {
                    string hundA = tempChSplit[0].ElementAt(tempChSplit[0].Count() - 3).ToString();
                    string TenA = tempChSplit[0].ElementAt(tempChSplit[0].Count() - 2).ToString();
                    string OneA = tempChSplit[0].ElementAt(tempChSplit[0].Count() - 1).ToString();
                    string kaA = hundA + TenA + OneA;
                    string aaA = "";
                    // Every character before the last three is kept, so any number of leading
                    // digits works: "123456.0" gives "123+456.0".
                    for (int i = 0; i < tempChSplit[0].Count() - 3; i++)
                    {
                        aaA = aaA + tempChSplit[0].ElementAt(i).ToString();
                    }

                    retCh = aaA + "+" + kaA + "." + tempChSplit[1];
                }
                else if (tempChSplit[0].Count() <= 3)
                {
                    string aaA = tempChSplit[0] ?? "";
                    string kaA = "0";
                    retCh = kaA + "+" + aaA + "." + tempChSplit[1];
                }
            }
            else
            {

                // Same split for a value with no decimal point, without the fraction part.
                if (ch.Count() > 3)
                {
                    string hund = ch.ElementAt(ch.Count() - 3).ToString();
                    string Ten = ch.ElementAt(ch.Count() - 2).ToString();
                    string One = ch.ElementAt(ch.Count() - 1).ToString();
                    string ka = hund + Ten + One;
                    string aa = "";
                    for (int i = 0; i < ch.Count() - 3; i++)
                    {
                        aa = aa + ch.ElementAt(i).ToString();
                    }

                    retCh = aa + "+" + ka;
                }
                else if (ch.Count() <= 3)
                {
                    string aa = ch ?? "";
                    string ka = "0";
                    retCh = ka + "+" + aa;
                }
            }

            return retCh;
        }

        /// <summary>
        /// Applies four size tiers. large is for the main readouts and coordinate entries, medium
        /// for settings titles and values, small for section dividers, headings and pin fields, and
        /// micro for pin action captions.
        /// </summary>
        private void changeFontSize(int largeSize, int mediumSize, int smallSize, int microSize)
        {
            labelCh.FontSize = largeSize;
            labelOff.FontSize = largeSize;
            labelEast.FontSize = largeSize;
            labelNorth.FontSize = largeSize;
            entryEast.FontSize = largeSize;
            entryNorth.FontSize = largeSize;
            labelLat.FontSize = largeSize;
            labelLong.FontSize = largeSize;
            entryLat.FontSize = largeSize;
            entryLong.FontSize = largeSize;
            labelPcode.FontSize = largeSize;
            entryPcode.FontSize = largeSize;
            entryCh.FontSize = largeSize;
            entryOff.FontSize = largeSize;

            titleProject.FontSize = mediumSize;
            labelCurProject.FontSize = mediumSize;
            titleAlignment.FontSize = mediumSize;
            labelCurAlignment.FontSize = mediumSize;
            titlePins.FontSize = mediumSize;
            labelCurPins.FontSize = mediumSize;
            titleLines.FontSize = mediumSize;
            labelCurLines.FontSize = mediumSize;
            titleTransformation.FontSize = mediumSize;
            labelCurTransformation.FontSize = mediumSize;
            titleOffset.FontSize = mediumSize;
            labelOffsetDisplay.FontSize = mediumSize;
            titleInternational.FontSize = mediumSize;
            labelInternational.FontSize = mediumSize;
            titleDecimal.FontSize = mediumSize;
            labelDecimalPlaces.FontSize = mediumSize;
            titleText.FontSize = mediumSize;
            labelFontSize.FontSize = mediumSize;
            titleMapScroll.FontSize = mediumSize;
            labelScrollMap.FontSize = mediumSize;
            titleMapType.FontSize = mediumSize;
            labelMapType.FontSize = mediumSize;
            labelPostcodeStart.FontSize = mediumSize;
            labelPostcodeSearchStart.FontSize = mediumSize;
            labelCrossHair.FontSize = mediumSize;
            titleCrossHair.FontSize = mediumSize;
            labelCrossSection.FontSize = mediumSize;
            titleCrossSection.FontSize = mediumSize;
            labelImportExists.FontSize = mediumSize;
            titleImport.FontSize = mediumSize;
            titleDistance.FontSize = mediumSize;
            titleFormat.FontSize = mediumSize;
            entryDistance.FontSize = mediumSize;
            labelCurFormat.FontSize = mediumSize;
            titleVertExag.FontSize = mediumSize;
            entryVertExag.FontSize = mediumSize;
            titleScale.FontSize = mediumSize;
            labelCurScale.FontSize = mediumSize;
            labelCurMapStatus.FontSize = mediumSize;
            titleMapStatus.FontSize = mediumSize;
            titleScaleBar.FontSize = mediumSize;
            labelCurScaleBar.FontSize = mediumSize;
            titleElevaton.FontSize = mediumSize;
            entryElevation.FontSize = mediumSize;
            titleOffsetCenter.FontSize = mediumSize;
            entryOffsetCenter.FontSize = mediumSize;
            entryCountryCode.FontSize = mediumSize;
            titleCountryCode.FontSize = mediumSize;
            titleScaleUnits.FontSize = mediumSize;
            labelCurScaleUnits.FontSize = mediumSize;
            labelCurCrossSectionCenter.FontSize = mediumSize;
            titleCrossSectionCenter.FontSize = mediumSize;

            dividerFile.FontSize = smallSize;
            dividerSettings.FontSize = smallSize;
            dividerMap.FontSize = smallSize;
            dividerCrossSection.FontSize = smallSize;
            labelChStart.FontSize = smallSize;
            labelOffStart.FontSize = smallSize;
            labelChSearchStart.FontSize = smallSize;
            labelOffSearchStart.FontSize = smallSize;
            labelEastStart.FontSize = smallSize;
            labelNorthStart.FontSize = smallSize;
            labelEastSearchStart.FontSize = smallSize;
            labelNorthSearchStart.FontSize = smallSize;
            labelLatStart.FontSize = smallSize;
            labelLatSearchStart.FontSize = smallSize;
            labelLongSearchStart.FontSize = smallSize;
            labelLongStart.FontSize = smallSize;


            buttonClearPins.FontSize = smallSize;
            labelCurPinType.FontSize = smallSize;

            entryPinID.FontSize = smallSize;
            entryPinNote.FontSize = smallSize;
            entryPinX.FontSize = smallSize;
            entryPinY.FontSize = smallSize;


            titleClearPins.FontSize = microSize;
            titleClearLines.FontSize = microSize;
            titleEditPin.FontSize = microSize;
            titlePlacePin.FontSize = microSize;
            titleSavePin.FontSize = microSize;

            titledeletePin.FontSize = microSize;
            titleOpenMaps.FontSize = microSize;


            titlePinID.FontSize = microSize;
            titleCurPinType.FontSize = microSize;
            titlePinNote.FontSize = microSize;
            titlePinX.FontSize = microSize;
            titlePinY.FontSize = microSize;

            buttonCreatePin.FontSize = microSize;

            // The landscape readouts are drawn at twice their tier. The postcode heading doubles
            // the medium size rather than the small size.
            labelLandCh.FontSize = largeSize * 2;
            labelLandOff.FontSize = largeSize * 2;
            labelLandChStart.FontSize = smallSize * 2;
            labelLandOffStart.FontSize = smallSize * 2;


            labelLandEast.FontSize = largeSize * 2;
            labelLandNorth.FontSize = largeSize * 2;
            labelLandEastStart.FontSize = smallSize * 2;
            labelLandNorthStart.FontSize = smallSize * 2;

            labelLandLat.FontSize = largeSize * 2;
            LabelLandLng.FontSize = largeSize * 2;
            labelLandLatStart.FontSize = smallSize * 2;
            labelLandLngStart.FontSize = smallSize * 2;

            labelLandPcode.FontSize = largeSize * 2;
            labelLandPcodeStart.FontSize = mediumSize * 2;
        }




    }
}
