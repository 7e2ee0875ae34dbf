/*
 * Handles the main page's line selector, cross-section elevation sampling and pin entry panel.
 * setLines reads each line row's tick and colour buttons into mapLineList and
 * crossSectionLineList, loads any missing KML files, and drops line data that no list still uses.
 * It then takes queued lines off the map and out of the cross-section, switches the cross-section
 * view on, rebuilds or removes it, and saves the choices in CrossSettings. getElevationData
 * samples ground heights across the alignment through the Google Elevation API. The pin methods
 * convert the two pin fields between chainage-offset, easting-northing and latitude-longitude
 * forms, with labelCurPinType naming the form the fields are in now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Plugin.Geolocator;
using System.IO;
using SkiaSharp;
using SkiaSharp.Views;
using static AlignmentViewer.workspace.dataTypes;
using System.Xml.Linq;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Applies the line selector's choices and hides the selector. Because the method is async
        /// void, its caller resumes at the first awaited KML load and gets no exceptions from it.
        /// Every later step, including the saves to settings, runs only after all loads finish.
        /// </summary>
        private async void setLines()
        {
            // Row 0 holds only a name label and a colour button, so it gets a saved colour but no
            // map or cross-section tick. The loop runs for that one row.
            for (int j = 0; j < 1; j++)
            {
                Grid gridLine = listLineGrid[j];
                Label labelName = (Label)gridLine.Children[0];
                Button buttonColour = (Button)gridLine.Children[1];
                // Color components run from 0 to 1, so each is scaled by 255 before rgbToHex. A
                // row named A is saved under the key LineColorA.
                CrossSettings.Current.AddOrUpdateValue("LineColor" + labelName.Text, rgbToHex(buttonColour.BackgroundColor.R * 255, buttonColour.BackgroundColor.G * 255, buttonColour.BackgroundColor.B * 255));
            }
            // Each remaining row holds, in order, the name label, the map tick button, the
            // cross-section tick button and the colour button. The check mark image adds the name
            // to its list if absent, and an empty Image removes it. Any other image leaves the
            // list unchanged.
            for (int i = 1; i < listLineGrid.Count(); i++)
            {
                Grid gridLine = listLineGrid[i];
                Label labelName = (Label)gridLine.Children[0];
                Button buttonMap = (Button)gridLine.Children[1];
                Button buttonCross = (Button)gridLine.Children[2];
                Button buttonColour = (Button)gridLine.Children[3];
                if ((string)buttonMap.Image == "checkMarkSmall.png" && !mapLineList.Contains(labelName.Text))
                {
                    mapLineList.Add(labelName.Text);
                }
                else if ((string)buttonMap.Image == "" && mapLineList.Contains(labelName.Text))
                {
                    mapLineList.Remove(labelName.Text);
                }
                if ((string)buttonCross.Image == "checkMarkSmall.png" && !crossSectionLineList.Contains(labelName.Text))
                {
                    crossSectionLineList.Add(labelName.Text);
                }
                else if ((string)buttonCross.Image == "" && crossSectionLineList.Contains(labelName.Text))
                {
                    crossSectionLineList.Remove(labelName.Text);
                }
                CrossSettings.Current.AddOrUpdateValue("LineColor" + labelName.Text, rgbToHex(buttonColour.BackgroundColor.R*255, buttonColour.BackgroundColor.G * 255, buttonColour.BackgroundColor.B * 255));
            }
            // A map line is loaded when it lacks its line data in dictionaryLines or its polyline
            // range in dictionaryLoadedLines. Files are read one after another as folder/name.kml
            // from the current folder.
            foreach (string lineName in mapLineList)
            {
                if (!dictionaryLines.ContainsKey(lineName) || !dictionaryLoadedLines.ContainsKey(lineName))
                {
                    await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + lineName + ".kml");
                }
            }
            // Cross-section lines need only their line data, not polylines on the map, so only
            // dictionaryLines is checked.
            foreach (string lineName in crossSectionLineList)
            {
                if (!dictionaryLines.ContainsKey(lineName))
                {
                    await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + lineName + ".kml");
                }
            }
            // Removes line data that neither list names any more. The index advances only when
            // nothing was removed, because a removal moves the next key into position i; ElementAt
            // reads the keys again on each pass.
            for (int i = 0; i < dictionaryLines.Count(); )
            {
                if (!mapLineList.Contains(dictionaryLines.Keys.ElementAt(i)) && !crossSectionLineList.Contains(dictionaryLines.Keys.ElementAt(i)))
                {
                    dictionaryLines.Remove(dictionaryLines.Keys.ElementAt(i));
                }
                else
                {
                    i++;
                }
            }


            // Each queued name must have an entry in dictionaryLoadedLines, whose pair holds the
            // first polyline index (Key) and one past the last (Value) of that line in
            // mapObject.Polylines. Names are taken from the end of the queue. Line data is kept
            // while the cross-section still uses the line.
            while (linesToRemove.Count() != 0)
            {
                if (!crossSectionLineList.Contains(linesToRemove.Last()))
                {
                    dictionaryLines.Remove(linesToRemove.Last());
                }

                // Removing from the highest index down keeps the lower indices of the same range
                // valid as RemoveAt shifts later polylines.
                for (int i = dictionaryLoadedLines[linesToRemove.Last()].Value - 1; i >= dictionaryLoadedLines[linesToRemove.Last()].Key; i--)
                {
                    mapObject.Polylines.RemoveAt(i);
                }

                // firstCoordinate is the last index removed and secondCoordinate the number of
                // polylines removed. Ranges that started after the removed one move down by that
                // count. Example: A is 0..3, B is 3..7 and C is 7..9 (end exclusive). Removing B
                // deletes indices 6 to 3 and gives 6 and 4, so C becomes 3..5 and A is unchanged.
                var firstCoordinate = dictionaryLoadedLines[linesToRemove.Last()].Value - 1;
                var secondCoordinate = dictionaryLoadedLines[linesToRemove.Last()].Value - dictionaryLoadedLines[linesToRemove.Last()].Key;
                dictionaryLoadedLines.Remove(linesToRemove.Last());
                for (int i = 0; i < dictionaryLoadedLines.Count(); i++)
                {
                    if (dictionaryLoadedLines[dictionaryLoadedLines.ElementAt(i).Key].Key > firstCoordinate)
                    {
                        dictionaryLoadedLines[dictionaryLoadedLines.ElementAt(i).Key] = new KeyValuePair<int, int>(dictionaryLoadedLines[dictionaryLoadedLines.ElementAt(i).Key].Key - secondCoordinate, dictionaryLoadedLines[dictionaryLoadedLines.ElementAt(i).Key].Value - secondCoordinate);
                    }
                }

                // Shrinking the queue is what ends the loop.
                linesToRemove.Remove(linesToRemove.Last());
            }

            // Taking a line out of the cross-section removes its intersection points. Its line
            // data is kept only while the map still shows it.
            while (crossSectionToRemove.Count() != 0)
            {
                if (!mapLineList.Contains(crossSectionToRemove.Last()))
                {
                    dictionaryLines.Remove(crossSectionToRemove.Last());
                }
                dictionaryIntersectPoints.Remove(crossSectionToRemove.Last());
                crossSectionToRemove.Remove(crossSectionToRemove.Last());
            }

            // The first cross-section line switches the cross-section on, saves that flag, then
            // builds intersections and then the view, in that order.
            if (crossSectionLineList.Count != 0 && !alignmentWorkspace.crossSection)
            {
                alignmentWorkspace.crossSection = true;
                labelCrossSection.Text = "Enabled";
                CrossSettings.Current.AddOrUpdateValue("crossSection", alignmentWorkspace.crossSection);
                createIntersection();
                createCrossSection();
            }
            else if (crossSectionLineList.Count != 0 && alignmentWorkspace.crossSection && !gridCrossection.IsVisible)
            {
                // Already enabled but hidden: intersections and the view are rebuilt for the
                // current lines.
                createIntersection();
                createCrossSection();
            }

            // With no cross-section lines left, the visible view is removed.
            // alignmentWorkspace.crossSection stays true here.
            if (crossSectionLineList.Count == 0 && alignmentWorkspace.crossSection && gridCrossection.IsVisible)
            {
                removeCrossSection();
            }

            // The label shows the single map line's name, or a summary when zero or several are
            // selected.
            gridLinesSelector.IsVisible = false;
            if (mapLineList.Count() == 0)
            {
                labelCurLines.Text = "None Selected";
            }
            else if (mapLineList.Count() == 1)
            {
                labelCurLines.Text = mapLineList[0];
            }
            else if (mapLineList.Count() > 1)
            {
                labelCurLines.Text = "Multiple Selected";
            }
            // Each list is saved as names each followed by a comma: A and B give "A,B," and an
            // empty list gives an empty string.
            string lineString = "";
            string crossString = "";
            foreach (string name in mapLineList)
            {
                lineString += name + ",";
            }
            foreach (string name in crossSectionLineList)
            {
                crossString += name + ",";
            }
            CrossSettings.Current.AddOrUpdateValue("mapLineString", lineString);
            CrossSettings.Current.AddOrUpdateValue("crossLineString", crossString);
        }

        /// <summary>
        /// Returns points whose X is the offset from the alignment and whose Y is ground elevation,
        /// sampled across the alignment at chainage ch. The sample line is centred on offset off
        /// and is alignmentWorkspace.distance long. Returns null with a message when the point is
        /// off the alignment or the request or parsing fails.
        /// </summary>
        private List<nrgVector2> getElevationData(double ch, double off)
        {
            double distance = 0;
            double elevation = 0;
            double samples = 0;
            // TryParse leaves 0 on failure, so a blank or non-numeric field leads to the silent
            // null return at the end.
            double.TryParse(entryDistance.Text, out distance);
            double.TryParse(entryElevation.Text, out elevation);

            if (elevation != 0 && distance != 0)
            {
                // The sample count is the distance field divided by the elevation field, rounded:
                // 100 and 5 give 20, and 100 and 30 give 3.
                samples = Math.Round(distance / elevation);

                // crosPoint is the easting and northing at chainage ch and offset off.
                nrgVector2 crosPoint = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(ch, off);

                nrgVector2 local = new nrgVector2()
                {
                    X = crosPoint.X,
                    Y = crosPoint.Y
                };
                // Only the returned bool is used; the chainage and offset written into abandonVar
                // are not read.
                nrgAlignmentVector5 abandonVar = new nrgAlignmentVector5();
                //this bool tells you if the X and Y value is over the alignment. Changes the Ch and offset values. 
                if (alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(local, ref abandonVar) == true)
                {

                    // The end points sit half of alignmentWorkspace.distance on each side of off,
                    // at the same chainage. With off 0 and distance 40 they fall at offsets 20 and
                    // -20.
                    nrgVector2 forward = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(ch, off + alignmentWorkspace.distance / 2);
                    nrgVector2 backward = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(ch, off - alignmentWorkspace.distance / 2);

                    // Both ends become latitude and longitude with Key first, matching the
                    // latitude,longitude order used in the request path.
                    KeyValuePair<double, double> forwardLatLong = alignmentWorkspace.helper.LatLongAltFromENL(forward.X, forward.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);
                    KeyValuePair<double, double> backwardLatLong = alignmentWorkspace.helper.LatLongAltFromENL(backward.X, backward.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);

                    // The Elevation API returns that many evenly spaced samples along the path
                    // from the forward point to the backward point.
                    string url = "https://maps.googleapis.com/maps/api/elevation/xml?path=" + forwardLatLong.Key + "," + forwardLatLong.Value + "|" + backwardLatLong.Key + "," + backwardLatLong.Value + "&samples=" + samples + "&key=YOUR_GOOGLE_API_KEY";

                    List<nrgVector2> elevationPoints = new List<nrgVector2>();
                    try
                    {
                        // XDocument.Load fetches the response synchronously. Each result element
                        // supplies a latitude, longitude and elevation. Any network, XML or number
                        // error goes to the catch and returns null.
                        foreach (XElement obj in XDocument.Load(url).Descendants("result"))
                        {
                            double latitude = Convert.ToDouble(obj.Element("location").Element("lat").Value);
                            double longitude = Convert.ToDouble(obj.Element("location").Element("lng").Value);
                            double elevation2 = Convert.ToDouble(obj.Element("elevation").Value);

                            // Each sample goes back to easting and northing and is projected onto
                            // the alignment, so X becomes its offset from the alignment, not its
                            // distance along the path.
                            KeyValuePair<double, double> newENL = alignmentWorkspace.helper.ENLFromLatLongAlt(latitude, longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);

                            nrgVector2 newLocal = new nrgVector2()
                            {
                                X = newENL.Key,
                                Y = newENL.Value
                            };
                            nrgAlignmentVector5 abandonVar1 = new nrgAlignmentVector5();
                            alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(newLocal, ref abandonVar1);

                            nrgVector2 newpoint = new nrgVector2()
                            {
                                X = abandonVar1.offset,
                                Y = elevation2
                            };
                            elevationPoints.Add(newpoint);
                        }
                        // The points pass through mergeSort before return. DisplayAlert is not
                        // awaited, so the points are returned while the notice is still open.
                        elevationPoints = mergeSort(elevationPoints);
                        DisplayAlert("Notice", "The cross-section will be paused while showing elevation data. Press the play button to resume automatic updating", "Ok");
                        return elevationPoints;
                    }
                    catch
                    {
                        DisplayAlert("Error", "Failed to retrieve elevation data.", "Ok");
                        return null;
                    }


                }
                else
                {
                    DisplayAlert("Error", "Not on alignment", "Ok");
                    return null;
                }

            }
            // Reached only when the distance or elevation field is zero or not a number.
            return null;

        }

        /// <summary>
        /// Unfocuses only the first focused entry in this order, since the else-if chain stops at
        /// the first match. Nothing happens when no entry is focused.
        /// </summary>
        private void hideEntries()
        {
            if (entryB.IsFocused)
            {
                entryB.Unfocus();
            }
            else if (entryCh.IsFocused)
            {
                entryCh.Unfocus();
            }
            else if (entryCountryCode.IsFocused)
            {
                entryCountryCode.Unfocus();
            }
            else if (entryDistance.IsFocused)
            {
                entryDistance.Unfocus();
            }
            else if (entryEast.IsFocused)
            {
                entryEast.Unfocus();
            }
            else if (entryElevation.IsFocused)
            {
                entryElevation.Unfocus();
            }
            else if (entryG.IsFocused)
            {
                entryG.Unfocus();
            }
            else if (entryHex.IsFocused)
            {
                entryHex.Unfocus();
            }
            else if (entryLat.IsFocused)
            {
                entryLat.Unfocus();
            }
            else if (entryLong.IsFocused)
            {
                entryLong.Unfocus();
            }
            else if (entryNorth.IsFocused)
            {
                entryNorth.Unfocus();
            }
            else if (entryOff.IsFocused)
            {
                entryOff.Unfocus();
            }
            else if (entryOffsetCenter.IsFocused)
            {
                entryOffsetCenter.Unfocus();
            }
            else if (entryPcode.IsFocused)
            {
                entryPcode.Unfocus();
            }
            else if (entryPinID.IsFocused)
            {
                entryPinID.Unfocus();
            }
            else if (entryPinNote.IsFocused)
            {
                entryPinNote.Unfocus();
            }
            else if (entryPinX.IsFocused)
            {
                entryPinX.Unfocus();
            }
            else if (entryPinY.IsFocused)
            {
                entryPinY.Unfocus();
            }
            else if (entryR.IsFocused)
            {
                entryR.Unfocus();
            }
            else if (entryVertExag.IsFocused)
            {
                entryVertExag.Unfocus();
            }
        }

        /// <summary>
        /// Converts the pin fields to chainage and offset from the form in labelCurPinType, but
        /// only while the pin edit panel is shown. It then relabels the panel with
        /// alignmentWorkspace.internationalDisplay. Station, Meterage and Chainage values are
        /// already chainage and offset, so they are kept as entered.
        /// </summary>
        private void setUpChOffPin()
        {
            if (gridEditPinPanel.IsVisible)
            {
                try
                {
                switch (labelCurPinType.Text)
                {
                    case ("Easting Northing"):
                        nrgAlignmentVector5 están = new nrgAlignmentVector5();
                        // Whether the point lies on the alignment is not checked here. The fields
                        // take the chainage and offset written into están, to four decimals.
                        alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(new nrgVector2()
                        {
                            X = Convert.ToDouble(entryPinX.Text),
                            Y = Convert.ToDouble(entryPinY.Text)
                        }, ref están);
                        entryPinX.Text = están.chainage.ToString("0.0000");
                        entryPinY.Text = están.offset.ToString("0.0000");
                        break;
                    case ("Latitude Longitude"):
                        nrgAlignmentVector5 lol = new nrgAlignmentVector5();
                        // entryPinX is read as latitude and entryPinY as longitude. They go to
                        // easting and northing first, then to chainage and offset.
                        KeyValuePair<double, double> NE = alignmentWorkspace.helper.ENLFromLatLongAlt(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text), 0, 0, 0, 0, alignmentWorkspace.transformation);
                        alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(new nrgVector2()
                        {
                            X = NE.Key,
                            Y = NE.Value
                        }, ref lol);
                        entryPinX.Text = lol.chainage.ToString("0.0000");
                        entryPinY.Text = lol.offset.ToString("0.0000");
                        break;
                    case ("Station"):
                        //nothing
                        break;
                    case ("Meterage"):
                        //nothing
                        break;
                    case ("Chainage"):
                        //nothing
                        break;
                }
                }
                catch (FormatException)
                {
                    // A field that is not a number is left as typed, and so is the pin type.
                    return;
                }
                // Reached for any pin type, including text that matches no case, as long as no
                // FormatException occurred.
                labelCurPinType.Text = alignmentWorkspace.internationalDisplay;
                titlePinX.Text = alignmentWorkspace.internationalDisplay;
                titlePinY.Text = "Offset";
            }

        }




        /// <summary>
        /// Converts the pin fields to easting and northing from the form in labelCurPinType, only
        /// while the pin edit panel is shown. Easting Northing has no case, so its values are kept.
        /// Station, Meterage and Chainage are handled alike.
        /// </summary>
        private void setUpENPin()
        {
            if (gridEditPinPanel.IsVisible)
            {
                try
                {
                switch (labelCurPinType.Text)
                {
                    case ("Station"):
                        // With a selected alignment, the fields are read as chainage and offset.
                        // Otherwise they are replaced by the map camera centre converted to
                        // easting and northing, and the typed values are not read.
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 station = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            entryPinX.Text = station.X.ToString("0.0000");
                            entryPinY.Text = station.Y.ToString("0.0000");
                        }
                        else
                        {
                            KeyValuePair<double, double> stat = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.CameraPosition.Target.Latitude, mapObject.CameraPosition.Target.Longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = stat.Key.ToString("0.0000");
                            entryPinY.Text = stat.Value.ToString("0.0000");
                        }
                        break;
                    case ("Meterage"):
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 meterage = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            entryPinX.Text = meterage.X.ToString("0.0000");
                            entryPinY.Text = meterage.Y.ToString("0.0000");
                        }
                        else
                        {
                            KeyValuePair<double, double> meter = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.CameraPosition.Target.Latitude, mapObject.CameraPosition.Target.Longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = meter.Key.ToString("0.0000");
                            entryPinY.Text = meter.Value.ToString("0.0000");
                        }
                        break;
                    case ("Chainage"):
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 chainage = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            entryPinX.Text = chainage.X.ToString("0.0000");
                            entryPinY.Text = chainage.Y.ToString("0.0000");
                        }
                        else
                        {
                            KeyValuePair<double, double> chain = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.CameraPosition.Target.Latitude, mapObject.CameraPosition.Target.Longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = chain.Key.ToString("0.0000");
                            entryPinY.Text = chain.Value.ToString("0.0000");
                        }
                        break;
                    case ("Latitude Longitude"):
                        // Latitude is read from entryPinX and longitude from entryPinY; the result
                        // has four decimals.
                        KeyValuePair<double, double> EN = alignmentWorkspace.helper.ENLFromLatLongAlt(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text), 0, 0, 0, 0, alignmentWorkspace.transformation);
                        entryPinX.Text = EN.Key.ToString("0.0000");
                        entryPinY.Text = EN.Value.ToString("0.0000");
                        break;

                }
                }
                catch (FormatException)
                {
                    // A field that is not a number is left as typed, and so is the pin type.
                    return;
                }
                // The titles and pin type change only after a conversion ran without a
                // FormatException.
                titlePinX.Text = "Easting";
                titlePinY.Text = "Northing";
                labelCurPinType.Text = "Easting Northing";
            }



        }


        // If the current position type was not latitude longitude, the new current position type latitude longitude
        // - convert current position type to latitude longitude
        private void setUpLLPin()
        {
            // Runs only while the pin edit panel is shown. Results use six decimals instead of
            // four. Latitude Longitude has no case, so its values are kept.
            if (gridEditPinPanel.IsVisible)
            {
                try
                {
                switch (labelCurPinType.Text)
                {
                    case ("Station"):
                        // With a selected alignment, chainage and offset go to easting and
                        // northing and then to latitude and longitude. Otherwise the camera centre
                        // latitude and longitude are used directly and the typed values are
                        // ignored. Meterage and Chainage below do the same.
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 station = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            KeyValuePair<double, double> chain = alignmentWorkspace.helper.LatLongAltFromENL(station.X, station.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = chain.Key.ToString("0.000000");
                            entryPinY.Text = chain.Value.ToString("0.000000");
                        }
                        else
                        {
                            entryPinX.Text = mapObject.CameraPosition.Target.Latitude.ToString("0.000000");
                            entryPinY.Text = mapObject.CameraPosition.Target.Longitude.ToString("0.000000");
                        }
                        break;
                    case ("Meterage"):
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 meterage = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            KeyValuePair<double, double> station = alignmentWorkspace.helper.LatLongAltFromENL(meterage.X, meterage.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = station.Key.ToString("0.000000");
                            entryPinY.Text = station.Value.ToString("0.000000");
                        }
                        else
                        {
                            entryPinX.Text = mapObject.CameraPosition.Target.Latitude.ToString("0.000000");
                            entryPinY.Text = mapObject.CameraPosition.Target.Longitude.ToString("0.000000");
                        }
                        break;
                    case ("Chainage"):
                        if (alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found" && alignmentWorkspace.currentAlignment != "None Selected")
                        {
                            nrgVector2 chainage = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text));
                            KeyValuePair<double, double> station = alignmentWorkspace.helper.LatLongAltFromENL(chainage.X, chainage.Y, 0, 0, 0, 0, alignmentWorkspace.transformation);
                            entryPinX.Text = station.Key.ToString("0.000000");
                            entryPinY.Text = station.Value.ToString("0.000000");
                        }
                        else
                        {
                            entryPinX.Text = mapObject.CameraPosition.Target.Latitude.ToString("0.000000");
                            entryPinY.Text = mapObject.CameraPosition.Target.Longitude.ToString("0.000000");
                        }
                        break;
                    case ("Easting Northing"):
                        // The fields are read as easting and northing and written back as latitude
                        // and longitude.
                        KeyValuePair<double, double> LL2 = alignmentWorkspace.helper.LatLongAltFromENL(Convert.ToDouble(entryPinX.Text), Convert.ToDouble(entryPinY.Text), 0, 0, 0, 0, alignmentWorkspace.transformation);
                        entryPinX.Text = LL2.Key.ToString("0.000000");
                        entryPinY.Text = LL2.Value.ToString("0.000000");
                        break;
                }
                }
                catch (FormatException)
                {
                    // A field that is not a number is left as typed, and so is the pin type.
                    return;
                }
                // Latitude goes in entryPinX and longitude in entryPinY, the order setUpENPin and
                // setUpChOffPin read them in.
                titlePinX.Text = "Latitude";
                titlePinY.Text = "Longitude";
                labelCurPinType.Text = "Latitude Longitude";
            }

        }
    }
}
