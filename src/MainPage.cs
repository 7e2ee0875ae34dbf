/*
 * Restores the page from stored preferences at start-up, reads KML line files into styled lines
 * for the map, and keeps the chainage prefix labels in step with the display setting. StartUp
 * copies each value from CrossSettings into the shared alignmentWorkspace, updates the matching
 * controls, and then asks whether to reopen the stored folder. loadLines keeps only the KML names
 * from a file list and, for the lines named in alignmentWorkspace.currentLines, awaits loadKmlFile
 * one file at a time. loadKmlFile parses the styles and LineString placemarks and passes the
 * result to placeLines under the file name. If the folder has no KML files, loadLines clears the
 * stored and in-memory line state instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Plugin.Settings;
using nrgFileRead;
using static AlignmentViewer.workspace;
using System.Xml.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Handles one folder listing: with no KML files it wipes all line state, otherwise it
        /// loads the lines recorded in the workspace when linesExist is set. It is async void, so
        /// callers cannot await it or catch its exceptions.
        /// </summary>
        private async void loadLines(List<string> files, bool linesExist)
        {
            gridLinesSelection.IsVisible = true;
            List<string> kmlFileNames = new List<string>();
            foreach (var file in files)
            {
                // The extension test is done on an upper-cased copy, so "a.kml" and "A.KML" both
                // pass. Only the file name is kept, because currentLines stores bare names that
                // are matched against this list.
                if (file.ToUpper().EndsWith(".KML")) { kmlFileNames.Add(Path.GetFileName(file)); }
            }
            if (kmlFileNames.Count <= 0)
            {
                labelCurLines.Text = "None Found";
                // Only polylines with a null Tag are removed, and tagged ones are kept. The index
                // moves on only when a line is kept, because removing one shifts the next line
                // into the same slot. For example, with Tags [null, t, null] the loop removes slot
                // 0 twice and ends with [t].
                int index = 0;
                while (index < mapObject.Polylines.Count)
                {
                    if (mapObject.Polylines[index].Tag != null) { index++; }
                    else { mapObject.Polylines.Remove(mapObject.Polylines[index]); }
                }
                // The stored settings, the line collections and currentLines are all reset, so
                // nothing from the previous folder can be reloaded later.
                CrossSettings.Current.AddOrUpdateValue("currentLines", "None Found");
                CrossSettings.Current.AddOrUpdateValue("mapLineString", "none");
                CrossSettings.Current.AddOrUpdateValue("crossLineString", "none");
                mapLineList.Clear();
                crossSectionLineList.Clear();
                linesToRemove.Clear();
                crossSectionToRemove.Clear();
                dictionaryIntersectPoints.Clear();
                dictionaryLines.Clear();
                dictionaryLoadedLines.Clear();
                alignmentWorkspace.currentLines = null;
                return;
            }
            // This label is shown whenever KML files exist, and it is overwritten below only if
            // lines were previously chosen.
            labelCurLines.Text = "None Selected";
            if (!linesExist) { return; }
            // A comma means several files were saved as one string, for example "a.kml,b.kml".
            // Each part is loaded only if that name is in this folder's KML list, and each load is
            // awaited before the next one starts.
            if (alignmentWorkspace.currentLines.Contains(','))
            {
                string[] pendingLines = alignmentWorkspace.currentLines.Split(',');
                labelCurLines.Text = "Multiple Selected";
                foreach (string line in pendingLines)
                {
                    if (kmlFileNames.Contains(line))
                    {
                        await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + line);
                    }
                }
            }
            else
            {
                labelCurLines.Text = alignmentWorkspace.currentLines;
                // A single saved name is loaded without checking it against kmlFileNames. If the
                // file is missing, the load fails inside loadKmlFile and shows its error alert.
                await loadKmlFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignmentWorkspace.currentLines);
            }
        }

        private async void StartUp()
        {
            
			// The folder listing uses the currentFolder held at this moment, before the stored
			// folder is read near the end of this method.
			nrgFileRead.reader.listFiles(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/");
            alignmentWorkspace.currentTransformation = CrossSettings.Current.GetValueOrDefault("currentTransformation", "Default (OSGB36)");
			// The default transformation is set up with false. Any other stored name is set up
			// with true, and if that throws, the user is alerted and the stored setting goes back
			// to the default.
			if (alignmentWorkspace.currentTransformation == "Default (OSGB36)") { setupTransformation(false); }
			else
			{
				try
				{
					setupTransformation(true);
				}
				catch
				{
                    DisplayAlert("Error", "Failed to load transformation: " + alignmentWorkspace.currentTransformation, "Ok");
					alignmentWorkspace.currentTransformation = "Default (OSGB36)";
                    CrossSettings.Current.AddOrUpdateValue("currentTransformation", "Default (OSGB36)");
				}
			}
            alignmentWorkspace.offsetDisplay = CrossSettings.Current.GetValueOrDefault("offsetDisplay", "-/+");
            labelOffsetDisplay.Text = alignmentWorkspace.offsetDisplay;
            alignmentWorkspace.internationalDisplay = CrossSettings.Current.GetValueOrDefault("internationalDisplay", "Chainage");
            labelInternational.Text = alignmentWorkspace.internationalDisplay;
            // Each display mode sets its own two-letter or one-letter prefix on both chainage
            // labels. A stored value other than these three leaves the labels as they were.
            if (alignmentWorkspace.internationalDisplay == "Chainage") 
            { 
                labelChStart.Text = "CH";
                labelChSearchStart.Text = "CH";
            }
            if (alignmentWorkspace.internationalDisplay == "Station") 
            { 
                labelChStart.Text = "ST";
                labelChSearchStart.Text = "ST";
            }
            if (alignmentWorkspace.internationalDisplay == "Meterage") 
            {
                labelChStart.Text = "M";
                labelChSearchStart.Text = "M";
            }
            alignmentWorkspace.decimalDisplay = CrossSettings.Current.GetValueOrDefault("decimalDisplay", 0);
            labelDecimalPlaces.Text = alignmentWorkspace.decimalDisplay.ToString();
            alignmentWorkspace.fontSize = CrossSettings.Current.GetValueOrDefault("fontSize", "Medium");
			labelFontSize.Text = alignmentWorkspace.fontSize;
			// Each size passes four descending font sizes, two points apart. An unrecognised
			// stored value leaves the fonts as they are.
			switch (alignmentWorkspace.fontSize)
			{
				case "Large": changeFontSize(25, 23, 21, 19); break;
				case "Medium": changeFontSize(23, 21, 19, 17); break;
				case "Small": changeFontSize(21, 19, 17, 15); break;
				case "Micro": changeFontSize(19, 17, 15, 13); break;
			}
			alignmentWorkspace.mapType = CrossSettings.Current.GetValueOrDefault("mapType", 0);
            // The stored integer is used as an index into mapTypeValues, so it must be a valid
            // index there. Index 0 is labelled as the street map.
            mapObject.MapType = mapTypeValues[alignmentWorkspace.mapType];
            selectedMapType = alignmentWorkspace.mapType;
            switch (alignmentWorkspace.mapType)
            {
                case 0: labelMapType.Text = "Street Map";break;
                case 1: labelMapType.Text = "Satellite Map";break;
                case 2: labelMapType.Text = "Hybrid Map";break;
            }
            // The street map gets a black scale bar and every other map type gets white, so the
            // bar stays readable on the imagery. Only the white branch also recolours the left,
            // right and centre frames.
            if (alignmentWorkspace.mapType == 0)
            {
                labelScale.TextColor = Color.Black;
                frameScale.BackgroundColor = Color.Black;
            }
            else
            {
                labelScale.TextColor = Color.White;
                frameScale.BackgroundColor = Color.White;
                frameScaleLeft.BackgroundColor = Color.White;
                frameScaleRight.BackgroundColor = Color.White;
                frameScaleCenter.BackgroundColor = Color.White;
            }
            alignmentWorkspace.scrollMap = CrossSettings.Current.GetValueOrDefault("scrollMap", false);
			if (alignmentWorkspace.scrollMap) { labelScrollMap.Text = "Enabled"; }
			else { labelScrollMap.Text = "Disabled"; }
			alignmentWorkspace.crosshairs = CrossSettings.Current.GetValueOrDefault("crosshairs", true);
            if (alignmentWorkspace.crosshairs)
			{
				labelCrossHair.Text = "Enabled";
				// Turning the crosshairs off clears the image source rather than hiding the
				// control.
				crossHairs.Source = "redCross.png";
			}
			else
			{
                crossHairs.Source = "";
				labelCrossHair.Text = "Disabled";
			}
            alignmentWorkspace.pinType = CrossSettings.Current.GetValueOrDefault("pinType", "international");
            // The pin type decides what the two pin entry fields ask for. In "international" mode
            // the first field takes its title from the current display mode, such as Chainage, and
            // the second field takes an offset.
            switch (alignmentWorkspace.pinType)
            {
                case "international": 
                    labelCurPinType.Text = alignmentWorkspace.internationalDisplay;
                    titlePinX.Text = alignmentWorkspace.internationalDisplay;
                    titlePinY.Text = "Offset";
                    entryPinX.Placeholder = "Enter " + alignmentWorkspace.internationalDisplay;
                    entryPinY.Placeholder = "Enter Offset";
                    break;
                case "eastingNorthing":
                    labelCurPinType.Text = "Easting Northing";
                    titlePinX.Text = "Easting";
                    titlePinY.Text = "Northing";
                    entryPinX.Placeholder = "Enter Easting";
                    entryPinY.Placeholder = "Enter Northing";
                    break;
                case "latitudeLongitude":
                    labelCurPinType.Text = "Latitude Longitude";
                    titlePinX.Text = "Latitude";
                    titlePinY.Text = "Longitude";
                    entryPinX.Placeholder = "Enter Latitude";
                    entryPinY.Placeholder = "Enter Longitude";
                    break;
            }
           
            alignmentWorkspace.crossSection = CrossSettings.Current.GetValueOrDefault("crossSection", false);
			if (alignmentWorkspace.crossSection)
			{
                labelCrossSection.Text = "Enabled";
                // The cross-section is built only when cross-section lines are already loaded, and
                // createIntersection runs before createCrossSection.
                if (crossSectionLineList.Count != 0)
                {
                    createIntersection();
                    createCrossSection();
                }
			}
			else if (!alignmentWorkspace.crossSection) { labelCrossSection.Text = "Disabled"; }
			// The stored latitude and longitude are used as the start position, with fixed
			// defaults when nothing is stored. The map is moved to a 150 m radius around that
			// point and is also given the same point at zoom 15 as its first camera view.
			alignmentWorkspace.pos = new Position(CrossSettings.Current.GetValueOrDefault("curLat", 53.1354360), CrossSettings.Current.GetValueOrDefault("curLng", -4.2501620));
            mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(alignmentWorkspace.pos, Distance.FromMeters(150)), true);
            mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(alignmentWorkspace.pos, 15);
            // Four stored flags, each expected to be a single "0" or "1", are joined into one
            // string so that each character position stands for one menu section. For example,
            // "1001" opens the file and cross-section sections and leaves settings and map closed.
            alignmentWorkspace.menuExpanded = CrossSettings.Current.GetValueOrDefault("fileExpanded", "0") + CrossSettings.Current.GetValueOrDefault("settingsExpanded", "0") + CrossSettings.Current.GetValueOrDefault("mapExpanded", "0") + CrossSettings.Current.GetValueOrDefault("crossSectionExpanded", "0");
			if (alignmentWorkspace.menuExpanded.ElementAt(0) == '1')
			{
				buttonCollapseFile.Image = "DropUp.png";
				fileExpander.IsVisible = true;
			}
			if (alignmentWorkspace.menuExpanded.ElementAt(1) == '1')
			{
				buttonCollapseSettings.Image = "DropUp.png";
				settingsExpander.IsVisible = true;
			}
			if (alignmentWorkspace.menuExpanded.ElementAt(2) == '1')
			{
				buttonCollapseMap.Image = "DropUp.png";
				mapExpander.IsVisible = true;
			}
            if (alignmentWorkspace.menuExpanded.ElementAt(3) == '1')
			{
				buttonCollapseCrossSection.Image = "DropUp.png";
				crossSectionExpander.IsVisible = true;
			}
            CrossSettings.Current.GetValueOrDefault("distance", 50.0);
            // Settings values are read back as doubles and shown with the current culture's
            // ToString.
            alignmentWorkspace.distance = CrossSettings.Current.GetValueOrDefault("distance", 50.0);
            entryDistance.Text = alignmentWorkspace.distance.ToString();
            alignmentWorkspace.vertExag = CrossSettings.Current.GetValueOrDefault("vertExag", 1.0);
            entryVertExag.Text = alignmentWorkspace.vertExag.ToString();
            alignmentWorkspace.scale = CrossSettings.Current.GetValueOrDefault("scale", true);
			if (alignmentWorkspace.scale) { labelCurScale.Text = "Enabled"; }
			else { labelCurScale.Text = "Disabled"; }
			alignmentWorkspace.chainageFormat = CrossSettings.Current.GetValueOrDefault("internationalFormat", false);
			// The label shows the two chainage formats by example: true means the plus-separated
			// style "10+000", false means plain "10000".
			if (alignmentWorkspace.chainageFormat) { labelCurFormat.Text = "10+000"; }
			else { labelCurFormat.Text = "10000"; }
			alignmentWorkspace.countryCode = CrossSettings.Current.GetValueOrDefault("countryCode", "");
            entryCountryCode.Text = alignmentWorkspace.countryCode;
            alignmentWorkspace.scaleBar = CrossSettings.Current.GetValueOrDefault("scaleBar", true);
			if (alignmentWorkspace.scaleBar) { labelCurScaleBar.Text = "Enabled"; }
			else { labelCurScaleBar.Text = "Disabled"; }
            alignmentWorkspace.offsetCenter = CrossSettings.Current.GetValueOrDefault("offsetCenter", 0.0);
            entryOffsetCenter.Text = alignmentWorkspace.offsetCenter.ToString();
            alignmentWorkspace.centeredByOffset = CrossSettings.Current.GetValueOrDefault("centeredByOffset", false);
			// When centring by mid-point, the offset-centre entry row is hidden because the offset
			// is not used.
			if (alignmentWorkspace.centeredByOffset == false) 
            { 
                labelCurCrossSectionCenter.Text = "Centre by Mid-point";
                gridOffsetCenter.IsVisible = false;
            }
			else if (alignmentWorkspace.centeredByOffset == true) 
            { 
                labelCurCrossSectionCenter.Text = "Centre by Offset"; 
                gridOffsetCenter.IsVisible = true;
            }
            alignmentWorkspace.currentFolder = CrossSettings.Current.GetValueOrDefault("currentFolder", "None Found");
            // A stored folder is accepted only if it is not the "None Found" marker and the full
            // path datapath + folder appears among the folders under datapath. Otherwise the
            // stored value is reset and all three selection grids are hidden.
            if (alignmentWorkspace.currentFolder == "None Found" || nrgFileRead.reader.listFolders(alignmentWorkspace.datapath).Contains(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder) == false)
            {
                CrossSettings.Current.AddOrUpdateValue("currentFolder", "None Found");
                gridAlignmentSelection.IsVisible = false;
                gridPinsSelection.IsVisible = false;
                gridLinesSelection.IsVisible = false;
                labelCurProject.Text = "None Found";
            }
            else
            {
                // The prompt offers "No" as the cancel button and "Yes" as the destructive button,
                // and the code acts on the text of the returned choice. Any other result leaves
                // the page unchanged.
                string buttonLoadCurrent = await DisplayActionSheet("Load " + alignmentWorkspace.currentFolder, "No", "Yes");
                switch (buttonLoadCurrent)
                {
                    case "No":
                        // Declining clears the folder, alignment, pins and lines. In memory they
                        // become "None Selected", while the stored settings get "None Found",
                        // which StartUp treats as having no folder on the next launch.
                        alignmentWorkspace.currentFolder = "None Selected";
                        CrossSettings.Current.AddOrUpdateValue("currentFolder", "None Found");
                        gridAlignmentSelection.IsVisible = false;
                        gridPinsSelection.IsVisible = false;
                        gridLinesSelection.IsVisible = false;
                        labelCurProject.Text = "None Selected";
                        alignmentWorkspace.currentAlignment = "None Selected";
                        alignmentWorkspace.currentPins = "None Selected";
                        alignmentWorkspace.currentLines = "None Selected";
                        CrossSettings.Current.AddOrUpdateValue("currentLines", "None Found");
                        CrossSettings.Current.AddOrUpdateValue("currentPins", "None Found");
                        CrossSettings.Current.AddOrUpdateValue("currentAlignment", "None Found");
                        CrossSettings.Current.AddOrUpdateValue("mapLineString", "none");
                        CrossSettings.Current.AddOrUpdateValue("crossLineString", "none");
                        break;
                    case "Yes":
                        loadCurProject();
                        break;
                }
            }
		}

        /// <summary>
        /// Any exception outside the per-placemark handling, including a load or parse failure,
        /// shows one error alert and places no lines.
        /// </summary>
        private async Task loadKmlFile(string filename)
        {
            XNamespace kml = XNamespace.Get("http://www.opengis.net/kml/2.2");
            try
            {
                XDocument document = XDocument.Load(filename);
                // Only a lower-case ".kml" is removed from the name, so an upper-case extension
                // stays in the name passed to placeLines.
                string lineName = Path.GetFileName(filename).Replace(".kml", "");
                List<dataTypes.LineStyle> styles = new List<dataTypes.LineStyle>();
                // Slot 0 always holds a black, 1-wide default style, which is used for lines whose
                // styleUrl is missing or matches no Style.
                dataTypes.LineStyle defaultStyle = new dataTypes.LineStyle();
                defaultStyle.col = Color.Black;
                defaultStyle.width = 1f;
                styles.Add(defaultStyle);
                foreach (XElement styleElement in document.Descendants(kml + "Style"))
                {
                    dataTypes.LineStyle style = new dataTypes.LineStyle();
                    // The id is taken from the Style element's first attribute, outside the inner
                    // try. A Style with no attributes therefore throws into the outer catch and
                    // the whole file fails.
                    style.id = styleElement.FirstAttribute.Value;
                    try
                    {
                        // KML writes colours as hex in aabbggrr order. The last six digits are
                        // kept, left-padded with zeros, and then the byte pairs are reversed to
                        // get red, green, blue. For example, "ff0000ff" becomes "0000ff", which
                        // gives red "ff", green "00", blue "00", that is "ff0000". A missing
                        // element or bad hex falls back to black.
                        string kmlColour = styleElement.Element(kml + "LineStyle").Element(kml + "color").Value;
                        string colour = "";
                        if (kmlColour.Length <= 6) { colour = kmlColour.ToString(); }
                        else if (kmlColour.Length == 8) { colour = kmlColour.Substring(2); }
                        else if (kmlColour.Length == 7) { colour = kmlColour.Substring(1); }
                        else { colour = "000000"; }
                        while (colour.Length < 6) { colour = "0" + colour; }
                        string red = colour.ElementAt(4).ToString() + colour.ElementAt(5).ToString();
                        string green = colour.ElementAt(2).ToString() + colour.ElementAt(3).ToString();
                        string blue = colour.ElementAt(0).ToString() + colour.ElementAt(1).ToString();
                        style.col = Color.FromHex(red + green + blue);
                    }
                    catch
                    {
                        style.col = Color.Black;
                    }
                    try
                    {
                        float width;
                        // A width that fails to parse leaves the value at 0. Only a missing
                        // LineStyle or width element throws and falls back to 1.
                        float.TryParse(styleElement.Element(kml + "LineStyle").Element(kml + "width").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out width);
                        style.width = width;
                    }
                    catch
                    {
                        style.width = 1f;
                    }
                    styles.Add(style);
                }

                List<dataTypes.Line> lines = new List<dataTypes.Line>();
                foreach (XElement placemark in document.Descendants(kml + "Placemark"))
                {
                    try
                    {
                        if (placemark.Elements(kml + "LineString").Any())
                        {
                            dataTypes.Line line = new dataTypes.Line();
                            List<dataTypes.Coord> coords = new List<dataTypes.Coord>();
                            // Line breaks and tabs are turned into spaces, so points split by
                            // any white space become separate tokens.
                            string coordinates = placemark.Element(kml + "LineString").Element(kml + "coordinates").Value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
                            // Repeated spaces produce empty tokens. An empty token, or any point
                            // with fewer than three comma-separated values, throws on indexing and
                            // is silently skipped. Values that do not parse become 0.
                            foreach (string point in coordinates.Split(' '))
                            {
                                try
                                {
                                    dataTypes.Coord coord = new dataTypes.Coord();
                                    string[] values = point.Split(',');
                                    double longitude, latitude, elevation;
                                    double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
                                    double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude);
                                    double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out elevation);
                                    // KML lists longitude first, so the order is swapped here: x
                                    // holds latitude and y holds longitude.
                                    coord.x = latitude;
                                    coord.y = longitude;
                                    coord.z = elevation;
                                    coords.Add(coord);
                                }
                                catch { }
                            }
                            // Placemarks that end up with fewer than two valid points are dropped,
                            // because they cannot form a line.
                            if (coords.Count >= 2)
                            {
                                line.coords = coords;
                                // A placemark whose name contains the alignment marker gets the
                                // marker as its desc and is excluded below. This check happens
                                // only when the placemark also has a description. Without a
                                // description, desc is the literal text "null" and the line is
                                // kept.
                                if (placemark.Elements(kml + "description").Any())
                                {
                                    if (placemark.Elements(kml + "name").Any() && placemark.Element(kml + "name").Value.ToString().Contains("NRGalignment:"))
                                    {
                                        line.desc = "NRGalignment:";
                                    }
                                    else
                                    {
                                        line.desc = placemark.Element(kml + "description").Value;
                                    }
                                }
                                else
                                {
                                    line.desc = "null";
                                }
                                if (placemark.Elements(kml + "styleUrl").Any())
                                {
                                    // The leading '#' of the styleUrl is dropped before matching
                                    // against Style ids. An empty styleUrl throws, and the whole
                                    // placemark is skipped.
                                    string styleId = placemark.Element(kml + "styleUrl").Value.Substring(1);
                                    // The loop does not stop at the first match, so if several
                                    // styles share an id, the last one wins.
                                    for (int i = 0; i < styles.Count; i++)
                                    {
                                        if (styles[i].id == styleId) { line.style = styles[i]; }
                                    }
                                }
                                if (line.style == null) { line.style = styles[0]; }
                                if (!line.desc.Contains("NRGalignment:")) { lines.Add(line); }
                            }
                        }
                    }
                    catch { }
                }
                // The lines are placed only after every placemark has been read, and they are
                // grouped under the file name without its extension.
                await placeLines(lineName, lines);
            }
            catch
            {
                DisplayAlert("Error", "Failed to load the selected file", "Ok");
            }
        }

        /// <summary>
        /// Sets the chainage prefixes and the pin entry title to the current international display.
        /// </summary>
        private void updateInternational()
        {
            // An unknown display value leaves labelChStart unchanged, and that existing prefix is
            // then copied to the search and land labels, so all three stay the same.
            switch (alignmentWorkspace.internationalDisplay)
            {
                case "Chainage": labelChStart.Text = "CH"; break;
                case "Station": labelChStart.Text = "ST"; break;
                case "Meterage": labelChStart.Text = "M"; break;
            }
            labelChSearchStart.Text = labelChStart.Text;
            labelLandChStart.Text = labelChStart.Text;
            titlePinX.Text = alignmentWorkspace.internationalDisplay;
            entryPinX.Placeholder = "Enter " + alignmentWorkspace.internationalDisplay;
        }
    }
}
