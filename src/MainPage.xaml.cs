/*
 * Builds the main map page: a Google map showing the loaded road alignment as a blue polyline,
 * along with pins and extra lines, plus a cross-section canvas, landscape coordinate panels and a
 * settings panel. The constructor does all of the wiring. Each button, picker, entry and gesture
 * gets a handler that edits the shared workspace, copies the choice into a label and, for most
 * settings, saves it through CrossSettings. Camera moves and pin selections convert
 * latitude/longitude to easting/northing with the workspace transformation, then ask the
 * horizontal alignment for chainage and offset. First-time loading waits for the first content
 * size change, and a one-second timer keeps raising the canDraw flag.
 */
using System;
using System.Collections.Generic;
using alignments;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Polyline = Xamarin.Forms.GoogleMaps.Polyline;
using Distance = Xamarin.Forms.GoogleMaps.Distance;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using static AlignmentViewer.workspace.dataTypes;
using CameraUpdate = Xamarin.Forms.GoogleMaps.CameraUpdate;
using CameraPosition = Xamarin.Forms.GoogleMaps.CameraPosition;
using Path = System.IO.Path;
using Thickness = Xamarin.Forms.Thickness;
using Plugin.Settings;
using nrgFileRead;
using Plugin.Geolocator.Abstractions;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        private bool firstRun = true; //Control if its the first launch of the program or not

        //Variable holding workspace data
        private workspace.dataTypes.CrossSection crossSection = new workspace.dataTypes.CrossSection();
        private List<string> linesToRemove = new List<string>();
        private List<string> crossSectionToRemove = new List<string>();
        /// <summary>
        /// Names of the line files drawn on the map. In the line selector, a row's map button shows
        /// a tick when its label text is in this list. The clear-lines button and a new project
        /// folder both empty it.
        /// </summary>
        private List<string> mapLineList = new List<string>();
        /// <summary>
        /// Names of the line files drawn in the cross-section view. When map lines are cleared, a
        /// name that is also in this list keeps its dictionaryLines entry, so the cross-section
        /// still has its geometry.
        /// </summary>
        private List<string> crossSectionLineList = new List<string>();
        /// <summary>
        /// One Grid per row of the line selector. Rows from index 1 hold a label, a map toggle, a
        /// cross-section toggle and a colour button as children 0 to 3. The colour confirm handler
        /// treats row 0 differently and takes its colour button from child 1.
        /// </summary>
        private List<Grid> listLineGrid = new List<Grid>();

        //Variables for the buttons in the same section on the menu
        private string pinSaveAs = "gpf";

        //Dictionaries stores pick insersection points for crosshair
        Dictionary<string, List<nrgVector2>> dictionaryIntersectPoints = new Dictionary<string, List<nrgVector2>>();

        //Dictionary stores a list of lines for cross-section view
        Dictionary<string, List<Line>> dictionaryLines = new Dictionary<string, List<Line>>();
        /// <summary>
        /// Keyed by line name and holding a pair of ints per line. Entries are removed for every
        /// map line when lines are cleared, and the whole dictionary is emptied when another
        /// project folder is picked.
        /// </summary>
        Dictionary<string, KeyValuePair<int, int>> dictionaryLoadedLines = new Dictionary<string, KeyValuePair<int, int>>();


        //Lists for the dropdown elements for the map view
        private List<MapType> mapTypeValues = new List<MapType>();

        //Page state
        private workspace alignmentWorkspace;
        /// <summary>
        /// Pan and zoom transform for the cross-section canvas. It starts at scale 1 on both axes
        /// with no translation. A double tap or the centre button sets it back to that, unless the
        /// view is locked.
        /// </summary>
        private Scale scale = new Scale();
        /// <summary>
        /// selectedMapType is kept between 0 and 2 and indexes mapTypeValues. currentPinId goes
        /// down by one on each delete or save-by-replacement and back to 0 when pins are cleared or
        /// reloaded. currentTagAmount is the field count of a GPF line minus five. curLineID picks
        /// the listLineGrid row whose colour is being edited.
        /// </summary>
        private int currentPinId, currentTagAmount, selectedMapType, curLineID;
        private double curOffset, offsetXToCenterTo, lat, lng, curWidth, curHeight;
        /// <summary>
        /// currentScale, x, y, xOffset and yOffset belong to the cross-section canvas. Both reset
        /// paths set them back together with scale: currentScale to 1 and the rest to 0.
        /// </summary>
        private double currentScale = 1, startScale, startX, startY, x, y, xOffset, yOffset;
        private double lX, lY, startLX, startLY, LStartScale, LCurrentScale;
        /// <summary>
        /// toUpdate is cleared by the pause button and set again by play. canDraw is raised by the
        /// one-second timer. firstload guards the one-time startup in Content.SizeChanged. xrepaint
        /// and yrepaint are raised just before the scale canvases are invalidated.
        /// </summary>
        private bool toUpdate = true, canDraw, firstload, isData, elevationFlag, xrepaint, yrepaint;
        /// <summary>
        /// Easting/northing of the pin being edited. The edit handler sets it from the pin's
        /// position for chainage-type pins, or from the pin's Tag for easting/northing pins.
        /// </summary>
        private nrgVector2 eGetCh;


        /// <summary>
        /// Takes the workspace prepared before the page opens and attaches every handler the page
        /// uses. Nearly all the work runs later, on UI events. Loading of projects and settings
        /// waits for the first Content.SizeChanged, when the page has been laid out.
        /// </summary>
        public MainPage(ref workspace currentWorkspace)
        {
            // Must come first: the XAML-named controls used below (mapObject, the pickers, grids
            // and entries) only exist after the markup is loaded.
            InitializeComponent();

            //show the user location
            mapObject.IsShowingUser = true;

            //setup scaling for cross-section panel
            scale.scaleX = 1.0;
            // Cross-section canvas starts at the identity transform: scale 1 on both axes and no
            // translation.
            scale.scaleY = 1.0;
            scale.transX = 0.0;
            scale.transY = 0.0;

            // The handlers below read and write this field. Only the locator subscription near the
            // end uses the parameter directly.
            alignmentWorkspace = currentWorkspace;

            //get the current and default latitude and longitudes
            double defLat = alignmentWorkspace.workspaceBounds.minX;
            double defLng = ((alignmentWorkspace.workspaceBounds.maxX -
                              alignmentWorkspace.workspaceBounds.minX) /
                             2.0);

            double defLat2 = alignmentWorkspace.workspaceBounds.minY;
            double defLng2 = ((alignmentWorkspace.workspaceBounds.maxY -
                               alignmentWorkspace.workspaceBounds.minY) /
                              2.0);

            //gets all the available maptypes from google
            foreach (var item in Enum.GetValues(typeof(MapType)))
            {
                // Enum.GetValues returns the MapType values ordered by their numeric value. Both
                // map type handlers index this list with 0, 1 or 2, so their
                // Street/Satellite/Hybrid labels depend on that order.
                mapTypeValues.Add((MapType)item);
            }

            alignmentWorkspace.widthScale = 100;

            //Setups up the OSB 36 transform and applies it
            alignmentWorkspace.transformation = alignmentWorkspace.Alignments.createOSTrans();

            // Runs on every camera move. It saves the new centre and the visible radius so they
            // outlast a restart and re-runs getRadius. While the search menu is open, it also
            // refills the search fields for the new centre and, when the cross-section view is on,
            // rebuilds the intersections.
            mapObject.CameraChanged += (sender, e) =>
                    {
                        //update current lat and long
                        CrossSettings.Current.AddOrUpdateValue("curLat", e.Position.Target.Latitude);
                        CrossSettings.Current.AddOrUpdateValue("curLng", e.Position.Target.Longitude);
                        // curRadius is the radius of the visible region in metres, read from
                        // VisibleRegion.Radius.Meters.
                        CrossSettings.Current.AddOrUpdateValue("curRadius", mapObject.VisibleRegion.Radius.Meters);

                        getRadius();

                        //If the search menu is visible then update the latitude and longitude
                        if (gridSearchMenu.IsVisible)
                        {
                            //Get the current location of the map
                            entryLat.Text = e.Position.Target.Latitude.ToString("0.000000");
                            entryLong.Text = e.Position.Target.Longitude.ToString("0.000000");

                            //Store the latitude and longitude values and build a new cameraUpdate
                            alignmentWorkspace.devicePosition = new Position(e.Position.Target.Latitude,
                                                                             e.Position.Target.Longitude);

                            // Keeps InitialCameraUpdate equal to the current view at the current
                            // zoom, so a map that initialises again starts where the user left it
                            // rather than at an older position.
                            mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(alignmentWorkspace.devicePosition, e.Position.Zoom);

                            //updates the pin info in the search menu
                            var ENL =
                                    alignmentWorkspace.helper.ENLFromLatLongAlt(e.Position.Target.Latitude,
                                                                                e.Position.Target.Longitude, 0, 0,
                                                                                0, 0,
                                                                                alignmentWorkspace.transformation);
                            // ENL.Key is the easting and ENL.Value the northing. They are packed
                            // into the vector type the alignment's chainage lookup takes.
                            nrgVector2 e2 = new nrgVector2
                            {
                                X = ENL.Key,
                                Y = ENL.Value
                            };

                            nrgAlignmentVector5 v = new nrgAlignmentVector5();
                            // getChainageAndOffset fills v through the ref parameter and returns a
                            // bool. When it returns false, both the chainage and offset fields
                            // show "????" instead of numbers.
                            bool canGet = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(e2, ref v);

                            // Any exception while formatting also falls back to "????" in both
                            // fields, so they are never left half updated.
                            try
                            {
                                if (!canGet)
                                {
                                    entryCh.Text = "????";
                                    // "????" is the page-wide marker for a chainage or offset that
                                    // could not be worked out.
                                    entryOff.Text = "????";
                                }

                                else
                                {
                                    //Check if chainage needs to be in 10 000 or 10+000 format
                                    if (alignmentWorkspace.chainageFormat)
                                    {
                                        // With chainageFormat on, the chainage is first rounded by
                                        // getDecimalDisplay and the resulting string is handed to
                                        // setChainage for the 10+000 form. setChainage takes a
                                        // string, so the rounding has to happen first.
                                        string convertCh = getDecimalDisplay(v.chainage);

                                        //Convert the chainage to 10+000 format
                                        entryCh.Text = setChainage(convertCh);
                                    }

                                    else
                                    {
                                        // Plain 10000 form: the chainage formatted only to the
                                        // chosen decimal places.
                                        entryCh.Text = getDecimalDisplay(v.chainage);
                                    }

                                    // -/+ format
                                    if (alignmentWorkspace.offsetDisplay == "-/+")
                                    {
                                        // "-/+" keeps the sign. Any other offsetDisplay value
                                        // shows the absolute value with a side word: a negative
                                        // offset gets "Left", and zero or positive gets "Right".
                                        // For v.offset = -2.5, the text is getDecimalDisplay(2.5)
                                        // + " Left".
                                        entryOff.Text = getDecimalDisplay(v.offset);
                                    }

                                    //left/right
                                    else if (v.offset < 0)
                                    {
                                        entryOff.Text =
                                                getDecimalDisplay(Math.Abs(v.offset)) + " Left";
                                    }

                                    else
                                    {
                                        entryOff.Text =
                                                getDecimalDisplay(Math.Abs(v.offset)) + " Right";
                                    }
                                }
                            }

                            catch
                            {
                                entryCh.Text = "????";
                                entryOff.Text = "????";
                            }

                            // Easting and northing are filled even when the chainage lookup
                            // failed, since they depend only on the transformation and not on the
                            // alignment.
                            entryEast.Text = getDecimalDisplay(ENL.Key);
                            entryNorth.Text = getDecimalDisplay(ENL.Value);
                        }

                        //lastly if there is no alignment then write it as such
                        if (alignmentWorkspace.currentAlignment == null ||
                            alignmentWorkspace.currentAlignment == "None Found")
                        {
                            // Runs after the search-menu block whether or not that menu is open.
                            // So with no alignment, or one named "None Found", the chainage fields
                            // read "????" even if the block above had just filled them.
                            entryCh.Text =
                                "????";
                            entryOff.Text =
                                    "????";
                        }

                        // Intersections are rebuilt only when the cross-section feature is on and
                        // both the search menu and the cross-section grid are visible.
                        if (alignmentWorkspace.crossSection && gridSearchMenu.IsVisible && gridCrossection.IsVisible)
                        {
                            createIntersection();
                        }
                    };

            // A long press on the map steps through the three map types, 0 to 1 to 2 and back to
            // 0. The choice is stored on the workspace only; unlike the map type picker, this path
            // does not write it to settings.
            mapObject.MapLongClicked += (sender, e) =>
                    {
                        selectedMapType++;
                        if (selectedMapType > 2)
                        {
                            selectedMapType = 0;
                        }

                        // The workspace value and the page's own counter stay equal, so the map
                        // type picker and this handler continue from the same index.
                        alignmentWorkspace.mapType = selectedMapType;

                        switch (alignmentWorkspace.mapType)
                        {
                            case 0:
                                labelMapType.Text = "Street Map";
                                break;
                            case 1:
                                labelMapType.Text = "Satellite Map";
                                break;
                            case 2:
                                labelMapType.Text = "Hybrid Map";
                                break;
                        }

                        mapObject.MapType = mapTypeValues[selectedMapType];

                        // The scale bar text and frames are black over the street map and white
                        // over the satellite and hybrid maps.
                        if (mapTypeValues[selectedMapType] == MapType.Street)
                        {
                            labelScale.TextColor = Color.Black;
                            frameScale.BackgroundColor = Color.Black;
                            frameScaleLeft.BackgroundColor = Color.Black;
                            frameScaleRight.BackgroundColor = Color.Black;
                            frameScaleCenter.BackgroundColor = Color.Black;
                        }

                        else
                        {
                            labelScale.TextColor = Color.White;
                            frameScale.BackgroundColor = Color.White;
                            frameScaleLeft.BackgroundColor = Color.White;
                            frameScaleRight.BackgroundColor = Color.White;
                            frameScaleCenter.BackgroundColor = Color.White;
                        }
                    };

            buttonSaveGpf.Clicked += (sender, args) =>
                    {
                        // Saving pins as GPF only shows the upgrade prompt; the return ends the
                        // handler there.
                        upgradePrompt();
                        return;
                    };

            buttonDeletePin.Clicked += (sender, args) =>
                    {
                        // Delete Pin
                        if (mapObject.SelectedPin == null)
                        {
                            // Deleting needs a selected pin; without one, an alert is shown and
                            // nothing changes.
                            DisplayAlert("Error", "There are no pins selected", "Ok");
                        }

                        else
                        {
                            // Removing the selected pin also lowers the pin counter by one, the
                            // same as the save-by-replacement path does.
                            mapObject.Pins.Remove(mapObject.SelectedPin);
                            currentPinId--;
                        }
                    };

            // Clearing pins empties the map, sets the counter to 0 and stores "None Found" as the
            // current pin file, both on the workspace and in settings.
            buttonClearPins.Clicked += (sender, args) =>
                    {
                        // Clear All Pins
                        mapObject.Pins.Clear();

                        //reset the number of pins created
                        currentPinId = 0;

                        //reset pins selection to none
                        if (labelCurPins.Text != "None Found")
                        {
                            // A label that already reads "None Found" is left alone; any other
                            // label text becomes "None Selected".
                            labelCurPins.Text = "None Selected";
                        }

                        alignmentWorkspace.currentPins = "None Found";
                        CrossSettings.Current.AddOrUpdateValue("currentPins", "None Found");
                    };

            // Removes every polyline whose Tag is null. The alignment polyline carries the Tag
            // "Alignment" and stays. The rest of the handler clears the line selection and its
            // bookkeeping.
            buttonClearLines.Clicked += (sender, args) =>
                    {
                        // Clear All Lines that are not Alignments
                        int i = 0;
                        // The index only moves on when a polyline is kept, because Remove shifts
                        // the next polyline down into the same index.
                        while (i < mapObject.Polylines.Count)
                        {
                            if (mapObject.Polylines[i].Tag == null)
                            {
                                mapObject.Polylines.Remove(mapObject.Polylines[i]);
                            }

                            else
                            {
                                i++;
                            }
                        }

                        // The current line selection is reset in four places: the workspace,
                        // settings, the picker and its label.
                        alignmentWorkspace.currentLines = "None Found";
                        CrossSettings.Current.AddOrUpdateValue("currentLines", "None Found");

                        //reset lines to none
                        pickerLines.SelectedIndex = -1;
                        labelCurLines.Text = "None Selected";

                        // For each map line, its drawn-line data stays if the cross-section view
                        // still lists the same name. Its loaded-line entry is dropped either way.
                        foreach (var item in mapLineList)
                        {
                            if (!crossSectionLineList.Contains(item))
                            {
                                dictionaryLines.Remove(item);
                            }
                            dictionaryLoadedLines.Remove(item);
                        }

                        // Emptied only after the loop above has used it to decide what to drop.
                        mapLineList.Clear();

                        // "none" is stored as the saved map line list.
                        CrossSettings.Current.AddOrUpdateValue("mapLineString", "none");

                        // Clears the image on child 1 of every row in the line selector. For rows
                        // from index 1 up, that child is the map toggle holding the tick.
                        for (int j = 0; j < listLineGrid.Count(); j++)
                        {
                            (listLineGrid[j].Children[1] as Button).Image = "";
                        }
                    };

            // Loading a project folder. overwriteFile runs on every change of selection. For a
            // folder other than the current one, the handler lists its files and rebuilds all
            // alignment, pin, line and transformation state from them. An index of -1 is skipped,
            // as in the other pickers, because it only means the selection was cleared.
            pickerFolder.SelectedIndexChanged += (sender, args) =>
                    {
                        //overwrite the data folder
                        App.SetupFiles.overwriteFile();

                        if (pickerFolder.SelectedIndex != -1)
                        {
                            //get the folder path
                            try
                            {
                                //This here prevents setup being called twice if the same folder is selected twice
                                if (pickerFolder.SelectedItem.ToString() != alignmentWorkspace.currentFolder)

                                {
                                    // Reached only for a folder other than the current one.
                                    // Picking the same folder again does nothing beyond
                                    // overwriteFile, so its setup is not run twice.
                                    alignmentWorkspace.currentFolder = pickerFolder.SelectedItem.ToString();
                                    CrossSettings.Current.AddOrUpdateValue("currentFolder", alignmentWorkspace.currentFolder);
                                    var strFiles = new List<string>();
                                    // The path is built as datapath + folder name + "/", and
                                    // datapath is used without a separator of its own here and in
                                    // every other path on this page.
                                    strFiles = nrgFileRead.reader.listFiles(alignmentWorkspace.datapath +
                                                          pickerFolder.SelectedItem + "/");
                                    //load up the alignments, lines, pins and transformations that are in this folder
                                    mapLineList.Clear();
                                    crossSectionLineList.Clear();
                                    labelCurProject.Text = pickerFolder.SelectedItem.ToString();

                                    // An empty folder shows a notice, but loading still goes on
                                    // with the empty list, so the previous project's cached data
                                    // is still cleared.
                                    if (strFiles.Count() == 0)
                                    {
                                        DisplayAlert("Notice", "The selected project does not contain any files.", "Ok");
                                    }
                                    // All cached intersection and line data from the previous
                                    // folder is dropped before the loaders run, so none of it
                                    // mixes with the new project.
                                    dictionaryIntersectPoints.Clear();
                                    dictionaryLines.Clear();
                                    dictionaryLoadedLines.Clear();
                                    mapLineList.Clear();
                                    crossSectionLineList.Clear();



                                    // Loaders run in a fixed order: alignment, pins, lines,
                                    // transformation, then the line selector list. Each loader
                                    // that takes a flag is passed false.
                                    setupAlignment(strFiles, false);
                                    setupPins(strFiles, false);
                                    loadLines(strFiles, false);
                                    setupTransformation(false);
                                    setupLinesList(strFiles);
                                }
                            }

                            catch
                            {
                                // A failure anywhere in listing or loading shows a single alert
                                // and resets the project label to "None Selected".
                                DisplayAlert("Error", "Failed to load the selected folder", "Ok");
                                labelCurProject.Text = "None Selected";
                            }
                        }
                    };

            // Loading an alignment. A new alignment object replaces the old one, and the file is
            // read according to its extension. The horizontal elements are then sampled into
            // drawing coordinates, which become a blue polyline tagged "Alignment". Finally, the
            // chainage and offset display is recalculated.
            pickerNst.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerNst.SelectedIndex != -1)
                        {
                            // Load NST or NAF file
                            try
                            {
                                // The old alignment is replaced before the load. If the load
                                // fails, the workspace holds an empty alignment rather than the
                                // previous one.
                                alignmentWorkspace.Alignments = new alignment();
                                // The file name is stored and saved before the load, so the
                                // setting keeps it even when the load then fails.
                                alignmentWorkspace.currentAlignment = pickerNst.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentAlignment", alignmentWorkspace.currentAlignment);

                                // ToUpper makes the extension test case-insensitive. A file that
                                // is neither .NST nor .NAF reaches the steps below with the empty
                                // alignment.
                                if (pickerNst.SelectedItem.ToString().ToUpper().EndsWith(".NST"))
                                {
                                    alignmentWorkspace.Alignments.loadNST(alignmentWorkspace.datapath +
                                                                          alignmentWorkspace.currentFolder + "/" +
                                                                          pickerNst.Items[pickerNst.SelectedIndex]);
                                }

                                else if (pickerNst.SelectedItem.ToString().ToUpper().EndsWith(".NAF"))
                                {
                                    alignmentWorkspace.Alignments.loadFile(alignmentWorkspace.datapath +
                                                                           alignmentWorkspace.currentFolder + "/" +
                                                                           pickerNst.Items[pickerNst.SelectedIndex]);
                                }

                                //calculate the new bounding box
                                alignmentWorkspace.workspaceBounds = alignmentWorkspace.Alignments.CalcHzExtents();

                                //calc the draw coords for the new alignment
                                var length = alignmentWorkspace.Alignments.horizontal.elements.OrderBy(x =>
                                             x.Chainage).Last().Chainage;

                                // length is the largest element chainage and firstCh the smallest,
                                // both taken by sorting the horizontal elements. With no elements,
                                // Last() and First() throw, which lands in the catch below.
                                var firstCh =
                                        alignmentWorkspace.Alignments.horizontal.elements.OrderBy(x =>
                                                  x.Chainage).First().Chainage;

                                // The drawing step is the chainage span split into 500, cut to an
                                // int. A span from 0 to 2400 gives 4. A span from 1000 to 1300
                                // gives 0, which the check below raises to 1.
                                int increment = (int)((length - firstCh) / 500);

                                if (increment < 1) //this is so very short alignments still work correctly
                                {
                                    increment = 1;
                                }

                                // Fills Alignments.coords with the sampled points at that step.
                                // The loop below reads the same list.
                                alignmentWorkspace.Alignments.calcDrawCoords(alignmentWorkspace.Alignments.coords, increment);

                                Polyline poly = null;
                                poly = new Polyline();

                                foreach (var item in alignmentWorkspace.Alignments.coords)
                                {
                                    var getLatLong =
                                            alignmentWorkspace.helper.LatLongAltFromENL(item.X, item.Y, 0, 0, 0, 0,
                                                                                        alignmentWorkspace.transformation);
                                    // Each sampled point is converted from easting/northing to
                                    // latitude (Key) and longitude (Value) with the current
                                    // transformation.
                                    poly.Positions.Add(new Position(getLatLong.Key, getLatLong.Value));
                                }

                                for (int i2 = 0; i2 < mapObject.Polylines.Count; i2++)
                                {
                                    if (mapObject.Polylines[i2].Tag != null)
                                    {
                                        mapObject.Polylines.Remove(mapObject.Polylines[i2]);
                                    }
                                }

                                // The Tag "Alignment" is what both line handlers rely on to keep
                                // this polyline: clear-lines keeps any tagged polyline, and the
                                // line picker keeps any whose Tag is "Alignment".
                                poly.IsClickable = true;
                                poly.StrokeColor = Color.Blue;
                                poly.StrokeWidth = 5;
                                poly.Tag = "Alignment";

                                mapObject.Polylines.Add(poly);

                                // The label shows the file name only after drawing succeeded. A
                                // failure leaves the earlier text in place.
                                labelCurAlignment.Text = pickerNst.Items[pickerNst.SelectedIndex];

                                //Recalculate the chainage and offsets
                                updateChainageAndOffset();
                            }

                            catch
                            {
                                // A failed load shows an alert. The alignment already replaced
                                // above stays empty.
                                DisplayAlert("Error", "Failed to load the selected file", "Ok");
                            }
                        }
                    };

            // Changing transformation. "Default (OSGB36)" is built in code by createOSTrans. Any
            // other item is read from a file of that name in the Transformation folder under
            // datapath. Both paths then call updateToNewTransformation.
            pickerTransform.SelectedIndexChanged += (sender, args) =>
                    {
                        // Transformation Selections
                        if (pickerTransform.SelectedIndex != -1)
                        {
                            //get the path to the file
                            try
                            {
                                // The name is saved before anything is loaded, so a failed read
                                // still leaves it in settings.
                                alignmentWorkspace.currentTransformation = pickerTransform.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentTransformation", alignmentWorkspace.currentTransformation);

                                //if the transformation selection is OSGB36 then we can load this automatically
                                if (pickerTransform.SelectedItem.ToString() == "Default (OSGB36)")
                                {
                                    alignmentWorkspace.transformation = alignmentWorkspace.Alignments.createOSTrans();
                                    updateToNewTransformation();
                                }

                                else
                                {
                                    //otherwise we load the selected transformation
                                    alignmentWorkspace.transformation = alignmentWorkspace.Alignments.ReadTransformation(
                                                alignmentWorkspace.datapath + "Transformation/" +
                                                pickerTransform.Items[pickerTransform.SelectedIndex]);

                                    //Update the map to the new changes
                                    updateToNewTransformation();
                                }

                                // The label only changes after the load and update succeed.
                                labelCurTransformation.Text = pickerTransform.Items[pickerTransform.SelectedIndex];
                            }

                            catch
                            {
                                DisplayAlert("Error", "Failed to load the selected file", "Ok");
                            }
                        }
                    };

            // Loading pins. The picked file must exist in the current project folder. Its
            // extension then picks the reader: .GPF lines through loadGPF, .KML placemarks through
            // loadKmlPins, or .TXT rows through loadAsciiPins.
            pickerPins.SelectedIndexChanged += (sender, args) =>
            {
                // Pins Selections
                if (pickerPins.SelectedIndex != -1)
                {
                    if (nrgFileRead.reader.fileExists(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" +
                                                      pickerPins.SelectedItem.ToString()))
                    {

                        if (pickerPins.SelectedItem.ToString().ToUpper().EndsWith(".GPF"))
                        {
                            try
                            {
                                // loadGPF returns one string per pin line. An empty list makes
                                // First() below throw, and the catch shows the load error.
                                List<string> temp = alignmentWorkspace.Alignments.loadGPF(alignmentWorkspace.datapath +
                                            alignmentWorkspace.currentFolder + "/" +
                                            pickerPins.SelectedItem.ToString());

                                //store current selection
                                alignmentWorkspace.currentPins = pickerPins.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentPins", alignmentWorkspace.currentPins);

                                //remove all the pins from the map
                                mapObject.Pins.Clear();
                                currentPinId = 0;
                                // Starting count of extra tag fields, taken from the first line.
                                // Each line with five or more fields overwrites it below, so the
                                // last such line decides.
                                currentTagAmount = temp.First().Split(',').Count() - 5;

                                //draw them on the map
                                for (int i = 0; i < temp.Count; i++)
                                {
                                    // A line with five or more fields passes its first four fields
                                    // to addPin unchanged and joins every field from index 4 on,
                                    // each with a leading comma. "P1,kerb,100,200,a,b" gives
                                    // addPin("P1", "kerb", "100", "200", ",a,b") and sets
                                    // currentTagAmount to 6 - 5 = 1.
                                    var eachData = temp[i].Split(',');

                                    //For gpf files with cross-section data within tags
                                    if (eachData.Count() >= 5)
                                    {
                                        string temp2 = "";

                                        for (int j = 4; j < eachData.Count(); j++)
                                        {
                                            temp2 = temp2 + "," + eachData[j];
                                        }


                                        addPin(eachData[0], eachData[1], eachData[2], eachData[3], temp2);
                                        currentTagAmount = eachData.Count() - 5;
                                    }

                                    //For gpf files with no cross-section data
                                    else if (eachData.Count() == 4)
                                    {
                                        // A four-field line has no second field, so an empty
                                        // string goes in its place and the last field, with a
                                        // leading comma, becomes the tag text. Lines with fewer
                                        // than four fields add nothing.
                                        addPin(eachData[0], "", eachData[1], eachData[2], "," + eachData[3]);
                                    }

                                    // Clearing the picker raises SelectedIndexChanged again. The
                                    // != -1 check makes that call do nothing. The file name was
                                    // already saved to currentPins, and the label uses that value
                                    // after the loop.
                                    pickerPins.SelectedIndex = -1;
                                }

                                // Shown only after every line was read without an exception.
                                labelCurPins.Text = alignmentWorkspace.currentPins;
                            }

                            catch
                            {
                                DisplayAlert("Error", "Failed to load the selected file", "Ok");
                            }
                        }

                        //Supports placemarks (could also be an icon)
                        else if (pickerPins.SelectedItem.ToString().ToUpper().EndsWith(".KML"))
                        {
                            try
                            {
                                // For KML, the name is saved and shown before reading, so both
                                // keep it even if loadKmlPins throws.
                                alignmentWorkspace.currentPins = pickerPins.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentPins", alignmentWorkspace.currentPins);
                                labelCurPins.Text = pickerPins.SelectedItem.ToString();

                                //reset the number of pins created
                                mapObject.Pins.Clear();
                                // Pins and both counters are reset before loadKmlPins adds the
                                // placemarks.
                                currentPinId = 0;
                                currentTagAmount = 0;

                                //load all the pins from the specifyed kml file
                                loadKmlPins(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + pickerPins.SelectedItem.ToString());
                            }

                            catch
                            {
                                DisplayAlert("Error", "Failed to load the pin file", "Ok");
                            }
                        }

                        //Supports ascii csv file
                        else if (pickerPins.SelectedItem.ToString().ToUpper().EndsWith(".TXT"))
                        {
                            try
                            {
                                // For TXT, the name is only saved and shown after loadAsciiPins
                                // returns without an exception.
                                loadAsciiPins(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + pickerPins.SelectedItem.ToString());

                                //store current selection
                                alignmentWorkspace.currentPins = pickerPins.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentPins", alignmentWorkspace.currentPins);
                                labelCurPins.Text = pickerPins.SelectedItem.ToString();
                                currentTagAmount = 0;
                            }

                            catch
                            {
                                DisplayAlert("Error", "Failed to load the pin file", "Ok");
                            }
                        }
                    }

                    else
                    {
                        // A file that does not exist gets the same alert as a failed load.
                        DisplayAlert("Error", "Failed to load the selected file", "Ok");
                    }
                }
            };

            // Loading a line file. Every polyline except the alignment is removed, then
            // loadKmlFile reads the KML at the picked path and draws it.
            pickerLines.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerLines.SelectedIndex != -1)
                        {
                            // Line Selections
                            try
                            {
                                //clear all pins except the alignment
                                alignmentWorkspace.currentLines = pickerLines.SelectedItem.ToString();
                                CrossSettings.Current.AddOrUpdateValue("currentLines", alignmentWorkspace.currentLines);
                                var path = alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" +
                                           pickerLines.SelectedItem;
                                int i = 0;

                                while (i < mapObject.Polylines.Count)
                                {
                                    // For a null Tag the ?. gives null, which also differs from
                                    // "Alignment", so untagged lines go too. i only moves on past
                                    // a kept polyline, because each removal shifts the list down.
                                    if (mapObject.Polylines[i].Tag?.ToString() != "Alignment")
                                    {
                                        mapObject.Polylines.Remove(mapObject.Polylines[i]);
                                    }

                                    else
                                    {
                                        i++;
                                    }
                                }

                                //convert the kml lines to nrgvector3 for drawing purposes
                                loadKmlFile(path);


                                // The label shows the file name only once loading returned without
                                // an exception.
                                labelCurLines.Text = pickerLines.Items[pickerLines.SelectedIndex];
                            }

                            catch
                            {
                                DisplayAlert("Error", "Failed to load the selected file", "Ok");
                            }
                        }
                    };

            pickerOffset.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerOffset.SelectedIndex != -1)
                        {
                            // The offset style is stored and saved, and updateChainageAndOffset
                            // redraws the values with it.
                            alignmentWorkspace.offsetDisplay = pickerOffset.SelectedItem.ToString();
                            CrossSettings.Current.AddOrUpdateValue("offsetDisplay", alignmentWorkspace.offsetDisplay);
                            updateChainageAndOffset();
                            labelOffsetDisplay.Text = pickerOffset.SelectedItem.ToString();
                        }
                    };

            pickerInternational.SelectedIndexChanged += (sender, args) =>
                    {
                        //International Settings (chainage, station, meterage)
                        if (pickerInternational.SelectedIndex != -1)
                        {
                            // International display (Chainage, Station or Meterage) is stored and
                            // saved. The switch then sets the CH, ST or M prefix on both chainage
                            // labels. When the pin editor already shows one of the other two
                            // chainage names, its X field is renamed to match.
                            alignmentWorkspace.internationalDisplay = pickerInternational.SelectedItem.ToString();
                            CrossSettings.Current.AddOrUpdateValue("internationalDisplay", alignmentWorkspace.internationalDisplay);

                            // Update a couple labels
                            labelInternational.Text = pickerInternational.SelectedItem.ToString();

                            switch (alignmentWorkspace.internationalDisplay)
                            {
                                case "Chainage":
                                    labelChStart.Text = "CH";
                                    labelChSearchStart.Text = "CH";

                                    // Easting/northing and latitude/longitude pin forms keep their
                                    // titles. Only a form already showing a chainage-type name is
                                    // renamed.
                                    if (labelCurPinType.Text == "Station" || labelCurPinType.Text == "Meterage")
                                    {
                                        titlePinX.Text = "Chainage";
                                        entryPinX.Placeholder = "Enter Chainage";
                                    }

                                    break;

                                case "Station":
                                    labelChStart.Text = "ST";
                                    labelChSearchStart.Text = "ST";

                                    if (labelCurPinType.Text == "Chainage" || labelCurPinType.Text == "Meterage")
                                    {
                                        titlePinX.Text = "Station";
                                        entryPinX.Placeholder = "Enter Station";
                                    }

                                    break;

                                case "Meterage":
                                    labelChStart.Text = "M";
                                    labelChSearchStart.Text = "M";

                                    if (labelCurPinType.Text == "Chainage" || labelCurPinType.Text == "Station")
                                    {
                                        titlePinX.Text = "Meterage";
                                        entryPinX.Placeholder = "Meterage";
                                    }

                                    break;
                            }

                            // The landscape prefix copies the portrait one after the switch. A
                            // value not in the switch leaves all of them unchanged.
                            labelLandChStart.Text = labelChStart.Text;

                            // getRadius runs again after the display change, as it does for the
                            // units and scale bar settings.
                            getRadius();
                        }
                    };

            pickerDecimalPlace.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerDecimalPlace.SelectedIndex != -1)
                        {
                            //Update the number of decimal places 
                            int.TryParse(pickerDecimalPlace.Items[pickerDecimalPlace.SelectedIndex],
                                         out alignmentWorkspace.decimalDisplay);
                            CrossSettings.Current.AddOrUpdateValue("decimalDisplay", alignmentWorkspace.decimalDisplay);
                            // After saving, the map display, the search fields, the pin labels and
                            // the selected pin's address are all reformatted with the new decimal
                            // count.
                            updateChainageAndOffset();
                            labelDecimalPlaces.Text = alignmentWorkspace.decimalDisplay.ToString();

                            // The search fields are worked out again for the current map centre,
                            // as in the camera handler.
                            var ENL = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.CameraPosition.Target.Latitude,
                                                                                  mapObject.CameraPosition.Target.Longitude,
                                                                                  0,
                                                                                  0, 0, 0,
                                                                                  alignmentWorkspace.transformation);

                            entryEast.Text = getDecimalDisplay(ENL.Key);
                            entryNorth.Text = getDecimalDisplay(ENL.Value);

                            nrgVector2 e = new nrgVector2
                            {
                                X = ENL.Key,
                                Y = ENL.Value
                            };
                            nrgAlignmentVector5 v = new nrgAlignmentVector5();
                            var canGet = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(e, ref v);

                            // When the lookup fails, both fields show "????".
                            if (canGet)
                            {
                                //Check if chainage needs to be in 10 000 or 10+000 format
                                if (alignmentWorkspace.chainageFormat)
                                {
                                    string convertCh = getDecimalDisplay(v.chainage);

                                    //Convert the chainage to 10+000 format
                                    entryCh.Text = setChainage(convertCh);
                                }

                                else
                                {
                                    entryCh.Text = getDecimalDisplay(v.chainage);
                                }

                                entryOff.Text = getDecimalDisplay(v.offset);
                            }

                            else
                            {
                                entryCh.Text = "????";
                                entryOff.Text = "????";
                            }

                            //Update the pin labels
                            double getLatitude, getLongitude;
                            // labelLat and labelLong hold the pin position as text.
                            // double.TryParse stores 0 when a label is not a number, so the
                            // conversion then runs for latitude 0, longitude 0.
                            double.TryParse(labelLat.Text, out getLatitude);
                            double.TryParse(labelLong.Text, out getLongitude);

                            var ENLPinLabel =
                                    alignmentWorkspace.helper.ENLFromLatLongAlt(getLatitude, getLongitude, 0,
                                                                                0,
                                                                                0, 0,
                                                                                alignmentWorkspace.transformation);

                            labelEast.Text = getDecimalDisplay(ENLPinLabel.Key);
                            labelNorth.Text = getDecimalDisplay(ENLPinLabel.Value);

                            // The landscape easting and northing labels copy the portrait ones.
                            labelLandEast.Text = labelEast.Text;
                            labelLandNorth.Text = labelNorth.Text;

                            // The selected pin's address is rebuilt in the format of whichever
                            // panel is visible: chainage, easting/northing, or latitude/longitude.
                            // Latitude/longitude is also used when none of these panels is
                            // visible.
                            if (mapObject.SelectedPin != null)
                            {
                                if (gridChainagePanel.IsVisible || gridChainageSearch.IsVisible || gridLandscapeChainage.IsVisible)
                                {
                                    changePinAddres("Chainage");
                                }

                                else if (gridENPanel.IsVisible || gridENSearch.IsVisible || gridLandscapeEN.IsVisible)
                                {
                                    changePinAddres("Easting Northing");
                                }

                                else if (gridLatLongPanel.IsVisible || gridLatLongSearch.IsVisible || gridLandscapeLL.IsVisible ||
                                  gridPcodePanel.IsVisible || gridPcodeSearch.IsVisible || gridLandscapePcode.IsVisible)
                                {
                                    changePinAddres("Latitude Longitude");
                                }

                                else
                                {
                                    changePinAddres("Latitude Longitude");
                                }
                            }
                        }
                    };

            pickerMapType.SelectedIndexChanged += (Object sender, EventArgs e) =>
                    {
                        // Map Type Selector
                        if (pickerMapType.SelectedIndex != -1)
                        {
                            // The picker text is turned into an index from 0 to 2, saved, and used
                            // to pick from mapTypeValues. Text not in the switch keeps the
                            // previous index.
                            labelMapType.Text = pickerMapType.SelectedItem.ToString();
                            switch (pickerMapType.SelectedItem.ToString())
                            {
                                case "Street Map":
                                    alignmentWorkspace.mapType = 0;
                                    selectedMapType = 0;
                                    break;
                                case "Satellite Map":
                                    alignmentWorkspace.mapType = 1;
                                    selectedMapType = 1;
                                    break;
                                case "Hybrid Map":
                                    alignmentWorkspace.mapType = 2;
                                    selectedMapType = 2;
                                    break;
                            }

                            CrossSettings.Current.AddOrUpdateValue("mapType", alignmentWorkspace.mapType);
                            mapObject.MapType = mapTypeValues[alignmentWorkspace.mapType];

                            // Index 0 (street) gets the black scale bar; the other two get the
                            // white one, matching the long-press handler.
                            if (alignmentWorkspace.mapType == 0)
                            {
                                labelScale.TextColor = Color.Black;
                                frameScale.BackgroundColor = Color.Black;
                                frameScaleLeft.BackgroundColor = Color.Black;
                                frameScaleRight.BackgroundColor = Color.Black;
                                frameScaleCenter.BackgroundColor = Color.Black;
                            }

                            else
                            {
                                labelScale.TextColor = Color.White;
                                frameScale.BackgroundColor = Color.White;
                                frameScaleLeft.BackgroundColor = Color.White;
                                frameScaleRight.BackgroundColor = Color.White;
                                frameScaleCenter.BackgroundColor = Color.White;
                            }
                        }
                    };

            pickerFontSize.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerFontSize.SelectedIndex != -1)
                        {
                            // Font size name is stored and saved. Each step down lowers all four
                            // sizes by 2, from 25/23/21/19 for Large to 19/17/15/13 for Micro. A
                            // name not in the switch leaves the sizes as they were.
                            alignmentWorkspace.fontSize = pickerFontSize.SelectedItem.ToString();
                            CrossSettings.Current.AddOrUpdateValue("fontSize", alignmentWorkspace.fontSize);

                            switch (alignmentWorkspace.fontSize)
                            {
                                case "Large":
                                    changeFontSize(25, 23, 21, 19);
                                    break;
                                case "Medium":
                                    changeFontSize(23, 21, 19, 17);
                                    break;
                                case "Small":
                                    changeFontSize(21, 19, 17, 15);
                                    break;
                                case "Micro":
                                    changeFontSize(19, 17, 15, 13);
                                    break;
                            }
                            labelFontSize.Text = alignmentWorkspace.fontSize;
                        }
                    };

            pickerUnits.SelectedIndexChanged += (sender, args) =>
                    {
                        if (pickerUnits.SelectedIndex != -1)
                        {
                            // Only the units label changes here. getRadius then runs.
                            if (pickerUnits.SelectedItem.ToString() == "Metric")
                            {
                                labelCurScaleUnits.Text = "Metric";
                            }

                            else if (pickerUnits.SelectedItem.ToString() == "Imperial")
                            {
                                labelCurScaleUnits.Text = "Imperial";
                            }
                            getRadius();
                        }
                    };

            buttonImport.Clicked += (sender, args) =>
            {
                // Importing only shows the upgrade prompt.
                upgradePrompt();
                return;
            };

            buttonProjectPick.Clicked += (sender, args) =>
                    {
                        List<string> folders = new List<string>();
                        // Lists the folders under datapath as full paths. Those paths are compared
                        // below with datapath + folder name.
                        folders = nrgFileRead.reader.listFolders(alignmentWorkspace.datapath);

                        // A datapath whose only folder is Transformation counts as having no
                        // project folders, and so does one with no folders at all.
                        if (folders.Contains(alignmentWorkspace.datapath + "Transformation") && folders.Count() <= 1)
                        {
                            labelCurProject.Text = "None Found";
                            DisplayAlert("Error", "There are no project folders found within the NRG folder", "Ok");
                        }

                        else if (folders.Count() <= 0)
                        {
                            labelCurProject.Text = "None Found";
                            DisplayAlert("Error", "There are no project folders found within the NRG folder", "Ok");
                        }

                        else
                        {
                            pickerFolder.Items.Clear();

                            foreach (string folder in folders)
                            {
                                // The Transformation folder is never offered. Of the other
                                // folders, only one whose path equals datapath + "Sample Project"
                                // is added.
                                if (folder != alignmentWorkspace.datapath + "Transformation")
                                {
                                    if (folder == alignmentWorkspace.datapath + "Sample Project")
                                    {
                                        pickerFolder.Items.Add(Path.GetFileName(folder));
                                    }
                                }
                            }

                            // Focus opens the picker, and its SelectedIndexChanged loads the
                            // folder. If nothing was added, an alert is shown instead.
                            if (pickerFolder.Items.Count >= 1)
                            {
                                pickerFolder.Focus();
                            }

                            else
                            {
                                DisplayAlert("Error", "There are no project folders found within the NRG folder",
                                             "Ok");
                            }
                        }
                    };

            buttonAlignmentPick.Clicked += (sender, args) =>
                    {
                        //overwrite the data folder
                        App.SetupFiles.overwriteFile();

                        List<string> strFiles = nrgFileRead.reader.listFiles(
                                                    alignmentWorkspace.datapath +
                                                    alignmentWorkspace.currentFolder + "/");

                        // An empty project folder shows "None Found" and an alert instead of
                        // opening the picker.
                        if (strFiles.Count <= 0)
                        {
                            labelCurAlignment.Text = "None Found";
                            DisplayAlert("Error", "There are no alignment files to load", "Ok");
                        }

                        else
                        {
                            pickerNst.Items.Clear();

                            foreach (string file in strFiles)
                            {
                                // Only .NST and .NAF files qualify, and of those only the one path
                                // datapath + "Sample Project/Haul 2.nst" is added.
                                if (file.ToUpper().EndsWith(".NST") || file.ToUpper().EndsWith(".NAF"))
                                {
                                    if (file == alignmentWorkspace.datapath + "Sample Project/Haul 2.nst")
                                    {
                                        pickerNst.Items.Add(Path.GetFileName(file));
                                    }
                                }
                            }

                            // Focusing the picker opens it, and its SelectedIndexChanged does the
                            // loading.
                            if (pickerNst.Items.Count >= 1)
                            {
                                pickerNst.Focus();
                            }

                            else
                            {
                                DisplayAlert("Error", "There are no alignment files to load", "Ok");
                            }
                        }
                    };

            buttonPinsPick.Clicked += (sender, args) =>
                    {

                        //overwrite the data folder
                        App.SetupFiles.overwriteFile();

                        List<string> strFiles = nrgFileRead.reader.listFiles(
                                                alignmentWorkspace.datapath +
                                                alignmentWorkspace.currentFolder + "/");

                        if (strFiles.Count <= 0)
                        {
                            labelCurPins.Text = "None Found";
                            DisplayAlert("Error", "There are no pin files to load", "Ok");
                        }

                        else
                        {
                            pickerPins.Items.Clear();

                            foreach (string file in strFiles)
                            {
                                // .GPF, .KML and .TXT files qualify, and of those only the two
                                // sample KML paths in "Sample Project" are added.
                                if (file.ToUpper().EndsWith(".GPF") || file.ToUpper().EndsWith(".KML") || file.ToUpper().EndsWith(".TXT"))
                                {
                                    if (file == alignmentWorkspace.datapath + "Sample Project/OGL.kml" || file == alignmentWorkspace.datapath + "Sample Project/Proposed.kml")
                                    {
                                        pickerPins.Items.Add(Path.GetFileName(file));
                                    }
                                }
                            }

                            if (pickerPins.Items.Count >= 1)
                            {
                                pickerPins.Focus();
                            }

                            else
                            {
                                DisplayAlert("Error", "There are no pin files to load", "Ok");
                            }
                        }
                    };

            // Line picker. It rebuilds the line rows with setupLinesList, sets each row's ticks
            // and colour from the two line lists and the saved colours, then shows the selector.
            buttonLinesPick.Clicked += (sender, args) =>
            {

                //overwrite the data folder
                App.SetupFiles.overwriteFile();

                List<string> strFiles = nrgFileRead.reader.listFiles(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/");

                if (strFiles.Count <= 0)
                {
                    DisplayAlert("Error", "There are no line files to load", "Ok");
                }

                else
                {
                    setupLinesList(strFiles);

                    // Row 0 is skipped because it has a different layout, with its colour button
                    // at child 1.
                    for (int i = 1; i < listLineGrid.Count(); i++)
                    {
                        var grid = listLineGrid[i];
                        var labelLine = (grid.Children[0] as Label);
                        var buttonMap = (grid.Children[1] as Button);
                        var buttonCrossSection = (grid.Children[2] as Button);
                        var buttonColor = (grid.Children[3] as Button);

                        // A tick on the map button means the line is in mapLineList. A tick on the
                        // cross-section button means it is in crossSectionLineList.
                        if (!mapLineList.Contains(labelLine.Text))
                        {
                            buttonMap.Image = "";
                        }
                        else
                        {
                            buttonMap.Image = "checkMarkSmall.png";
                        }

                        if (!crossSectionLineList.Contains(labelLine.Text))
                        {
                            buttonCrossSection.Image = "";
                        }
                        else
                        {
                            buttonCrossSection.Image = "checkMarkSmall.png";
                        }

                        // Colours are saved per line under "LineColor" plus the line name. A line
                        // with no saved colour shows as black.
                        buttonColor.BackgroundColor = Color.FromHex(CrossSettings.Current.GetValueOrDefault("LineColor" + labelLine.Text, "#000000"));
                        grid.IsVisible = true;
                    }

                    gridLinesList.IsVisible = true;
                    gridLinesSelector.IsVisible = true;
                }
            };

            // Transformation picker. "Default (OSGB36)" is always the first item, followed by each
            // .DAT file in the Transformation folder under datapath.
            buttonTransformationPick.Clicked += (sender, args) =>
                    {
                        List<string> strFiles = nrgFileRead.reader.listFiles(
                                                alignmentWorkspace.datapath + "Transformation/");

                        //ensure OSGB36 is selected
                        if (strFiles.Count <= 0)
                        {
                            // With no files in that folder, the built-in transformation is the
                            // only item offered.
                            pickerTransform.Items.Clear();
                            pickerTransform.Items.Add("Default (OSGB36)");
                            pickerTransform.Focus();
                        }

                        else
                        {

                            pickerTransform.Items.Clear();
                            pickerTransform.Items.Add("Default (OSGB36)");

                            foreach (string file in strFiles)
                            {
                                if (file.ToUpper().EndsWith(".DAT"))
                                {
                                    pickerTransform.Items.Add(Path.GetFileName(file));
                                }
                            }

                            if (pickerTransform.Items.Count >= 1)
                            {
                                pickerTransform.Focus();
                            }

                            else
                            {
                                DisplayAlert("Error", "There are no transformation files to load",
                                             "Ok");
                            }
                        }
                    };

            buttonDecimalPlaces.Clicked += (sender, args) =>
                    {
                        // These buttons only open their picker. The work is done in the picker's
                        // SelectedIndexChanged handler.
                        pickerDecimalPlace.Focus();
                    };

            buttonOffsetDisplay.Clicked += (sender, args) =>
                    {
                        pickerOffset.Focus();
                    };

            buttonInternational.Clicked += (sender, args) =>
                    {
                        pickerInternational.Focus();
                    };

            buttonFontSize.Clicked += (sender, args) =>
                    {
                        pickerFontSize.Focus();
                    };

            buttonScrollMap.Clicked += (sender, args) =>
                    {
                        // Flips scrollMap, updates its label and saves the new value.
                        if (alignmentWorkspace.scrollMap)
                        {
                            alignmentWorkspace.scrollMap = false;
                            labelScrollMap.Text = "Disabled";
                        }

                        else if (!alignmentWorkspace.scrollMap)
                        {
                            alignmentWorkspace.scrollMap = true;
                            labelScrollMap.Text = "Enabled";
                        }

                        CrossSettings.Current.AddOrUpdateValue("scrollMap", alignmentWorkspace.scrollMap);
                    };

            buttonMapType.Clicked += (sender, args) =>
            {
                pickerMapType.Focus();
            };

            buttonCrossHair.Clicked += (sender, args) =>
                    {
                        // The label text, not the workspace flag, decides which way the toggle
                        // goes. An empty Source hides the crosshair image, and "redCross.png"
                        // shows it.
                        if (labelCrossHair.Text == "Enabled")
                        {
                            alignmentWorkspace.crosshairs = false;
                            CrossSettings.Current.AddOrUpdateValue("crosshairs", alignmentWorkspace.crosshairs);
                            labelCrossHair.Text = "Disabled";
                            crossHairs.Source = "";
                        }

                        else if (labelCrossHair.Text == "Disabled")
                        {
                            alignmentWorkspace.crosshairs = true;
                            CrossSettings.Current.AddOrUpdateValue("crosshairs", alignmentWorkspace.crosshairs);
                            labelCrossHair.Text = "Enabled";
                            crossHairs.Source = "redCross.png";
                        }
                    };

            buttonCountryCode.Clicked += (sender, args) =>
                    {
                        entryCountryCode.Focus();
                    };

            entryCountryCode.Focused += (sender, args) =>
                    {
                        // While the country code entry has focus, its button is disabled so a tap
                        // cannot focus it again.
                        buttonCountryCode.IsEnabled = false;
                    };

            entryCountryCode.Unfocused += (sender, args) =>
                    {
                        buttonCountryCode.IsEnabled = true;
                        // The entry text is stored and saved when it loses focus. The postcode
                        // search refuses to run while this text is empty.
                        alignmentWorkspace.countryCode = entryCountryCode.Text;
                        CrossSettings.Current.AddOrUpdateValue("countryCode", alignmentWorkspace.countryCode);
                    };

            buttonFile.Clicked += (sender, args) =>
                    {
                        // selectFolder runs on every press, before the view switches between the
                        // map and the settings content. While settings are shown, the map's top
                        // buttons, the pin panel and the text overlay are hidden.
                        selectFolder();
                        if (!gridFileContent.IsVisible)
                        {
                            buttonFile.Image = "Back.png";
                            buttonNRGIcon.IsVisible = false;
                            buttonPinDropDown.IsVisible = false;
                            gridMain.IsVisible = false;
                            gridFileContent.IsVisible = true;
                            gridPinButtonPanel.IsVisible = false;
                            labelTextData.IsVisible = false;
                        }

                        else if (gridFileContent.IsVisible)
                        {
                            if (gridLinesSelector.IsVisible)
                            {
                                gridLinesSelector.IsVisible = false;
                                gridColorPicker.IsVisible = false;
                                gridSimpleColorPicker.IsVisible = false;
                                // Closing settings with the line selector still open applies the
                                // line choices with setLines, as the confirm button would.
                                setLines();
                            }
                            buttonFile.Image = "SettingsIcon.png";
                            buttonNRGIcon.IsVisible = true;
                            buttonPinDropDown.IsVisible = true;
                            gridMain.IsVisible = true;
                            gridEditPinPanel.IsVisible = false;
                            gridFileContent.IsVisible = false;
                            labelTextData.IsVisible = true;
                            // Any picker left open is hidden when returning to the map.
                            hidePickers();
                        }
                    };

            // Portrait coordinate buttons. Each one shows its own panel and hides the other three,
            // sets its own opacity to 1 and the rest to 0.5, and rebuilds the selected pin's
            // address in its format.
            buttonChOff.Clicked += (sender, args) =>
                    {
                        //Setup the chainage input boxes
                        setUpChOffPin();

                        gridENPanel.IsVisible = false;
                        gridLatLongPanel.IsVisible = false;
                        gridPcodePanel.IsVisible = false;
                        gridChainagePanel.IsVisible = true;
                        buttonChOff.Opacity = 1;
                        buttonEN.Opacity = 0.5;
                        buttonLatLong.Opacity = 0.5;
                        buttonPcode.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Chainage");
                        }
                    };

            buttonEN.Clicked += (sender, args) =>
                    {
                        // Setup the easting northing input boxes
                        setUpENPin();

                        gridChainagePanel.IsVisible = false;
                        gridLatLongPanel.IsVisible = false;
                        gridPcodePanel.IsVisible = false;
                        gridENPanel.IsVisible = true;
                        buttonEN.Opacity = 1;
                        buttonChOff.Opacity = 0.5;
                        buttonLatLong.Opacity = 0.5;
                        buttonPcode.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Easting Northing");
                        }
                    };

            buttonLatLong.Clicked += (sender, args) =>
                    {
                        //Setup the latitude longitude input boxes
                        setUpLLPin();

                        gridChainagePanel.IsVisible = false;
                        gridENPanel.IsVisible = false;
                        gridPcodePanel.IsVisible = false;
                        gridLatLongPanel.IsVisible = true;
                        buttonLatLong.Opacity = 1;
                        buttonChOff.Opacity = 0.5;
                        buttonEN.Opacity = 0.5;
                        buttonPcode.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Latitude Longitude");
                        }
                    };

            // Postcode panel. It uses the latitude/longitude input setup and then looks up a
            // postcode for the pin labels' position. The lookup is awaited, and any failure shows
            // an alert.
            buttonPcode.Clicked += async (sender, args) =>
            {
                try
                {
                    //Setup the latitude longitude input boxes
                    setUpLLPin();

                    gridChainagePanel.IsVisible = false;
                    gridENPanel.IsVisible = false;
                    gridLatLongPanel.IsVisible = false;
                    gridPcodePanel.IsVisible = true;
                    buttonPcode.Opacity = 1;
                    buttonChOff.Opacity = 0.5;
                    buttonEN.Opacity = 0.5;
                    buttonLatLong.Opacity = 0.5;
                    if (mapObject.SelectedPin != null)
                    {
                        changePinAddres("Latitude Longitude");
                    }

                    // Unparsable label text gives 0, so the lookup then runs for latitude 0,
                    // longitude 0.
                    double getLatitude, getLongitude;
                    double.TryParse(labelLat.Text, out getLatitude);
                    double.TryParse(labelLong.Text, out getLongitude);
                    var postCode = await App.PostCodeSearch.getPostCode(getLatitude, getLongitude);
                    labelPcode.Text = postCode;
                    labelLandPcode.Text = postCode;
                }

                catch (Exception)
                {
                    DisplayAlert("Error", "Failed to retrieve postcode", "Ok");
                }
            };

            buttonSearchPanel.Clicked += (sender, args) =>
                    {
                        // Opens the search menu. The map centre is read before any grid changes.
                        var getPosition3 = new Position(mapObject.CameraPosition.Target.Latitude,
                                                        mapObject.CameraPosition.Target.Longitude);

                        // gridBackground is hidden first and only shown again if one of the four
                        // portrait panels was visible.
                        gridBackground.IsVisible = false;
                        gridLowerMenu.IsVisible = false;
                        gridSearchMenu.IsVisible = true;

                        // The visible portrait panel is swapped for its search counterpart, whose
                        // button is highlighted while the other three are dimmed.
                        if (gridChainagePanel.IsVisible)
                        {
                            gridChainagePanel.IsVisible = false;
                            gridChainageSearch.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonChOffSearch.Opacity = 1;
                            buttonENSearch.Opacity = 0.5;
                            buttonLatLongSearch.Opacity = 0.5;
                            buttonPcodeSearch.Opacity = 0.5;
                        }
                        else if (gridENPanel.IsVisible)
                        {
                            gridENPanel.IsVisible = false;
                            gridENSearch.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonENSearch.Opacity = 1;
                            buttonChOffSearch.Opacity = 0.5;
                            buttonLatLongSearch.Opacity = 0.5;
                            buttonPcodeSearch.Opacity = 0.5;
                        }
                        else if (gridLatLongPanel.IsVisible)
                        {
                            gridLatLongPanel.IsVisible = false;
                            gridLatLongSearch.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonLatLongSearch.Opacity = 1;
                            buttonChOffSearch.Opacity = 0.5;
                            buttonENSearch.Opacity = 0.5;
                            buttonPcodeSearch.Opacity = 0.5;
                        }
                        else if (gridPcodePanel.IsVisible)
                        {
                            gridPcodePanel.IsVisible = false;
                            gridPcodeSearch.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonPcodeSearch.Opacity = 1;
                            buttonChOffSearch.Opacity = 0.5;
                            buttonENSearch.Opacity = 0.5;
                            buttonLatLongSearch.Opacity = 0.5;
                        }
                        // Zooms, with animation, to a 100 m radius around the centre read above.
                        // That centre also becomes devicePosition and the InitialCameraUpdate.
                        mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(getPosition3, Distance.FromMeters(100)), true);
                        alignmentWorkspace.devicePosition = getPosition3;
                        mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                    };

            // Search coordinate buttons work like the portrait ones, but on the search panels.
            buttonChOffSearch.Clicked += (sender, args) =>
                    {
                        //Setup the chainage input boxes
                        setUpChOffPin();

                        gridENSearch.IsVisible = false;
                        gridLatLongSearch.IsVisible = false;
                        gridPcodeSearch.IsVisible = false;
                        gridChainageSearch.IsVisible = true;
                        buttonChOffSearch.Opacity = 1;
                        buttonENSearch.Opacity = 0.5;
                        buttonLatLongSearch.Opacity = 0.5;
                        buttonPcodeSearch.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Chainage");
                        }
                    };

            buttonENSearch.Clicked += (sender, args) =>
                    {
                        // Setup the easting northing input boxes
                        setUpENPin();

                        gridChainageSearch.IsVisible = false;
                        gridLatLongSearch.IsVisible = false;
                        gridPcodeSearch.IsVisible = false;
                        gridENSearch.IsVisible = true;
                        buttonENSearch.Opacity = 1;
                        buttonChOffSearch.Opacity = 0.5;
                        buttonLatLongSearch.Opacity = 0.5;
                        buttonPcodeSearch.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Easting Northing");
                        }
                    };

            buttonLatLongSearch.Clicked += (sender, args) =>
                    {
                        //Setup the latitude longitude input boxes
                        setUpLLPin();

                        gridChainageSearch.IsVisible = false;
                        gridENSearch.IsVisible = false;
                        gridPcodeSearch.IsVisible = false;
                        gridLatLongSearch.IsVisible = true;
                        buttonLatLongSearch.Opacity = 1;
                        buttonChOffSearch.Opacity = 0.5;
                        buttonENSearch.Opacity = 0.5;
                        buttonPcodeSearch.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Latitude Longitude");
                        }
                    };

            buttonPcodeSearch.Clicked += (sender, args) =>
                    {
                        //Setup the latitude longitude input boxes
                        setUpLLPin();

                        gridChainageSearch.IsVisible = false;
                        gridENSearch.IsVisible = false;
                        gridLatLongSearch.IsVisible = false;
                        gridPcodeSearch.IsVisible = true;
                        buttonPcodeSearch.Opacity = 1;
                        buttonChOffSearch.Opacity = 0.5;
                        buttonENSearch.Opacity = 0.5;
                        buttonLatLongSearch.Opacity = 0.5;
                        if (mapObject.SelectedPin != null)
                        {
                            changePinAddres("Latitude Longitude");
                        }
                    };

            buttonExitSearch.Clicked += (sender, args) =>
                    {
                        // Closing the search menu. The four portrait coordinate buttons and the
                        // search panel button are shown again, and the visible search panel is
                        // swapped back to its portrait panel.
                        var getPosition = new Position(mapObject.CameraPosition.Target.Latitude,
                                                       mapObject.CameraPosition.Target.Longitude);

                        gridBackground.IsVisible = false;
                        gridSearchMenu.IsVisible = false;
                        gridLowerMenu.IsVisible = true;
                        buttonChOff.IsVisible = true;
                        buttonEN.IsVisible = true;
                        buttonLatLong.IsVisible = true;
                        buttonPcode.IsVisible = true;
                        buttonSearchPanel.IsVisible = true;

                        if (gridChainageSearch.IsVisible)
                        {
                            gridChainageSearch.IsVisible = false;
                            gridChainagePanel.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonChOff.Opacity = 1;
                            buttonEN.Opacity = 0.5;
                            buttonLatLong.Opacity = 0.5;
                            buttonPcode.Opacity = 0.5;
                        }
                        else if (gridENSearch.IsVisible)
                        {
                            gridENSearch.IsVisible = false;
                            gridENPanel.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonEN.Opacity = 1;
                            buttonChOff.Opacity = 0.5;
                            buttonLatLong.Opacity = 0.5;
                            buttonPcode.Opacity = 0.5;
                        }
                        else if (gridLatLongSearch.IsVisible)
                        {
                            gridLatLongSearch.IsVisible = false;
                            gridLatLongPanel.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonLatLong.Opacity = 1;
                            buttonChOff.Opacity = 0.5;
                            buttonEN.Opacity = 0.5;
                            buttonPcode.Opacity = 0.5;
                        }
                        else if (gridPcodeSearch.IsVisible)
                        {
                            gridPcodeSearch.IsVisible = false;
                            gridPcodePanel.IsVisible = true;
                            gridBackground.IsVisible = true;
                            buttonPcode.Opacity = 1;
                            buttonChOff.Opacity = 0.5;
                            buttonEN.Opacity = 0.5;
                            buttonLatLong.Opacity = 0.5;
                        }
                        // As on opening, the map zooms to a 100 m radius around the centre and
                        // stores it as devicePosition and the InitialCameraUpdate.
                        mapObject.MoveToRegion(MapSpan.FromCenterAndRadius(getPosition, Distance.FromMeters(100)), true);
                        alignmentWorkspace.devicePosition = getPosition;
                        mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPosition(alignmentWorkspace.devicePosition);
                    };

            buttonGotoSearch.Clicked += (sender, args) =>
                    {
                        // The visible search panel picks the search: chainage/offset,
                        // easting/northing, latitude/longitude or postcode.
                        if (gridChainageSearch.IsVisible)
                        {
                            moveToChOff();
                        }
                        else if (gridENSearch.IsVisible)
                        {
                            moveToEN();
                        }
                        else if (gridLatLongSearch.IsVisible)
                        {
                            moveToLatLng();
                        }
                        else if (gridPcodeSearch.IsVisible)
                        {
                            // A postcode search needs a non-empty country code from settings;
                            // without one, an alert is shown instead.
                            if (entryCountryCode.Text != null && entryCountryCode.Text != "")
                            {
                                moveToPCode();
                            }

                            else
                            {
                                DisplayAlert("Error", "Please enter a country code in the settings first", "Ok");
                            }
                        }
                    };

            entryPcode.Focused += (sender, args) =>
                    {
                        // Clears the text "Enter Postcode" on focus so typing starts from an empty
                        // field.
                        if (entryPcode.Text == "Enter Postcode")
                        {
                            entryPcode.Text = "";
                        }
                    };

            buttonCreatePin.Clicked += (sender, args) =>
            {
                // The button's text picks the mode. "Create" adds a pin from the ID, note, X and Y
                // entries with an empty tag argument. "Save" adds a pin with the selected pin's
                // Tag and then removes the selected pin, so an edit is done by replacing the pin.
                if (buttonCreatePin.Text == "Create")
                {
                    switch (labelCurPinType.Text)
                    {
                        // Chainage, Station and Meterage all go through createInternationalPin.
                        // Easting Northing and Latitude Longitude have their own creators.
                        case "Chainage":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   "");
                            break;

                        case "Station":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   "");
                            break;

                        case "Meterage":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   "");
                            break;

                        case "Easting Northing":
                            createEastingNorthingPin(entryPinID.Text, entryPinNote.Text,
                                                     entryPinX.Text,
                                                     entryPinY.Text,
                                                     "");
                            break;

                        case "Latitude Longitude":
                            createLatitudeLongitudePin(entryPinID.Text, entryPinNote.Text,
                                                       entryPinX.Text,
                                                       entryPinY.Text,
                                                       "");
                            break;
                    }
                    // After creating, the editor closes and the map and its top buttons come back.
                    gridEditPinPanel.IsVisible = false;
                    gridMapPanel.IsVisible = true;
                    buttonFile.IsVisible = true;
                    buttonNRGIcon.IsVisible = true;
                    buttonPinDropDown.IsVisible = true;
                }

                else if (buttonCreatePin.Text == "Save")
                {
                    switch (labelCurPinType.Text)
                    {
                        // The Tag is read from SelectedPin here, before the pin is removed below.
                        case "Chainage":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   mapObject.SelectedPin.Tag.ToString());
                            break;

                        case "Station":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   mapObject.SelectedPin.Tag.ToString());
                            break;

                        case "Meterage":
                            createInternationalPin(entryPinID.Text, entryPinNote.Text,
                                                   entryPinX.Text,
                                                   entryPinY.Text,
                                                   mapObject.SelectedPin.Tag.ToString());
                            break;

                        case "Easting Northing":
                            createEastingNorthingPin(entryPinID.Text, entryPinNote.Text,
                                                     entryPinX.Text,
                                                     entryPinY.Text,
                                                     mapObject.SelectedPin.Tag.ToString());
                            break;

                        case "Latitude Longitude":
                            createLatitudeLongitudePin(entryPinID.Text, entryPinNote.Text,
                                                       entryPinX.Text,
                                                       entryPinY.Text,
                                                       mapObject.SelectedPin.Tag.ToString());
                            break;
                    }

                    // The old pin is removed only after its replacement exists, and the counter
                    // drops by one. Clearing SelectedPin ends the edit.
                    mapObject.Pins.Remove(mapObject.SelectedPin);
                    currentPinId--;
                    gridEditPinPanel.IsVisible = false;
                    gridMapPanel.IsVisible = true;
                    buttonFile.IsVisible = true;
                    buttonNRGIcon.IsVisible = true;
                    buttonPinDropDown.IsVisible = true;
                    mapObject.SelectedPin = null;
                }
            };

            buttonPinID.Clicked += (sender, args) =>
                    {
                        // The ID, X, Y and note fields each have an overlay button. Pressing it
                        // focuses the entry, which hides the button until the entry loses focus.
                        entryPinID.Focus();
                    };

            entryPinID.Focused += (sender, args) =>
                    {
                        buttonPinID.IsVisible = false;
                    };

            entryPinID.Unfocused += (sender, args) =>
                    {
                        buttonPinID.IsVisible = true;
                    };

            buttonPinX.Clicked += (sender, args) =>
                    {
                        entryPinX.Focus();
                    };

            entryPinX.Focused += (sender, args) =>
                    {
                        buttonPinX.IsVisible = false;
                    };

            entryPinX.Unfocused += (sender, args) =>
                    {
                        buttonPinX.IsVisible = true;
                    };

            buttonPinY.Clicked += (sender, args) =>
                    {
                        entryPinY.Focus();
                    };

            entryPinY.Focused += (sender, args) =>
                    {
                        buttonPinY.IsVisible = false;
                    };

            entryPinY.Unfocused += (sender, args) =>
                    {
                        buttonPinY.IsVisible = true;
                    };

            buttonPinNote.Clicked += (sender, args) =>
                    {
                        entryPinNote.Focus();
                    };

            entryPinNote.Focused += (sender, args) =>
                    {
                        buttonPinNote.IsVisible = false;
                    };

            entryPinNote.Unfocused += (sender, args) =>
                    {
                        buttonPinNote.IsVisible = true;
                    };

            buttonPlacePin.Clicked += (sender, args) =>
            {

                // Place pin. The first press opens the editor filled in for the map centre, in the
                // format of the visible panel; a press while the editor is open closes it.
                if (!gridEditPinPanel.IsVisible)
                {
                    // pinType follows the visible portrait or search panel. With none of these
                    // panels visible, it keeps its last value.
                    if (gridChainagePanel.IsVisible || gridChainageSearch.IsVisible)
                    {
                        // For chainage panels, the pin type is the international display name:
                        // Chainage, Station or Meterage.
                        alignmentWorkspace.pinType = alignmentWorkspace.internationalDisplay;
                    }

                    else if (gridENPanel.IsVisible || gridENSearch.IsVisible)
                    {
                        alignmentWorkspace.pinType = "Easting Northing";
                    }

                    else if (gridLatLongPanel.IsVisible || gridLatLongSearch.IsVisible || gridPcodePanel.IsVisible || gridPcodeSearch.IsVisible)
                    {
                        alignmentWorkspace.pinType = "Latitude Longitude";
                    }
                    var ENLCurPin =
                            alignmentWorkspace.helper.ENLFromLatLongAlt(
                                                                        mapObject.CameraPosition.Target.Latitude,
                                                                        mapObject.CameraPosition.Target.Longitude, 0,
                                                                        0, 0, 0,
                                                                        alignmentWorkspace.transformation);

                    var getPosition =
                            new Position(mapObject.CameraPosition.Target.Latitude,
                                         mapObject.CameraPosition.Target.Longitude);

                    // A new pin starts with an empty ID and note.
                    entryPinNote.Text = "";
                    entryPinID.Text = "";

                    switch (alignmentWorkspace.pinType)
                    {
                        case "Chainage":
                            nrgVector2 eCurPinCh = new nrgVector2
                            {
                                X = ENLCurPin.Key,
                                Y = ENLCurPin.Value
                            };
                            // Chainage, station and meterage are filled the same way, always to
                            // four decimals whatever decimalDisplay is. Only the titles differ.
                            nrgAlignmentVector5 v = new nrgAlignmentVector5();
                            alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(eCurPinCh, ref v);
                            entryPinX.Text = v.chainage.ToString("0.0000");
                            entryPinY.Text = v.offset.ToString("0.0000");
                            labelCurPinType.Text = "Chainage";
                            titlePinX.Text = "Chainage";
                            titlePinY.Text = "Offset";
                            break;

                        case "Station":
                            nrgAlignmentVector5 v1 = new nrgAlignmentVector5();
                            alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(new nrgVector2
                            {

                                X = ENLCurPin.Key,
                                Y = ENLCurPin.Value
                            }, ref v1);
                            entryPinX.Text = v1.chainage.ToString("0.0000");
                            entryPinY.Text = v1.offset.ToString("0.0000");
                            labelCurPinType.Text = "Station";
                            titlePinX.Text = "Station";
                            titlePinY.Text = "Offset";
                            break;

                        case "Meterage":
                            nrgAlignmentVector5 v2 = new nrgAlignmentVector5();
                            alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(new nrgVector2
                            {

                                X = ENLCurPin.Key,
                                Y = ENLCurPin.Value
                            }, ref v2);
                            entryPinX.Text = v2.chainage.ToString("0.0000");
                            entryPinY.Text = v2.offset.ToString("0.0000");
                            labelCurPinType.Text = "Meterage";
                            titlePinX.Text = "Meterage";
                            titlePinY.Text = "Offset";
                            break;

                        case "Easting Northing":

                            // Easting and northing come straight from the conversion, to four
                            // decimals.
                            entryPinX.Text = ENLCurPin.Key.ToString("0.0000");
                            entryPinY.Text = ENLCurPin.Value.ToString("0.0000");
                            labelCurPinType.Text = "Easting Northing";
                            titlePinX.Text = "Easting";
                            titlePinY.Text = "Northing ";
                            break;

                        case "Latitude Longitude":

                            // Latitude and longitude use six decimals, as elsewhere on this page.
                            entryPinX.Text = getPosition.Latitude.ToString("0.000000");
                            entryPinY.Text = getPosition.Longitude.ToString("0.000000");
                            labelCurPinType.Text = "Latitude Longitude";
                            titlePinX.Text = "Latitude";
                            titlePinY.Text = "Longitude";
                            break;
                    }

                    // "Create" tells the create/save handler to add a new pin rather than replace
                    // one.
                    buttonCreatePin.Text = "Create";
                    gridPinButtonPanel.IsVisible = false;
                    gridEditPinPanel.IsVisible = true;

                }

                else if (gridEditPinPanel.IsVisible)
                {
                    // A second press closes the editor and shows the map panel again.
                    gridMapPanel.IsVisible = true;
                    gridEditPinPanel.IsVisible = false;
                }
            };

            //Allows user to click on a pin and also edit it with the edit button
            mapObject.PinClicked += (sender, e) =>
                    {
                        // Selecting a pin shows the edit button. Pressing that button loads the
                        // pin into the editor.
                        buttonEditPin.IsVisible = true;
                    };

            buttonEditPin.Clicked += async (sender, args) =>
            {
                // Hides the map and its top buttons, opens the editor and fills it from the
                // selected pin, then sets the create button to "Save".
                gridPinButtonPanel.IsVisible = true;
                buttonFile.IsVisible = false;
                buttonNRGIcon.IsVisible = false;
                buttonPinDropDown.IsVisible = false;
                gridMapPanel.IsVisible = false;
                gridEditPinPanel.IsVisible = true;
                buttonEditPin.IsVisible = false;

                // A pin's Tag is a comma list whose first field is its coordinate type
                // ("Chainage", "Station", "Meterage", "Easting Northing" or "Latitude Longitude").
                // For chainage and easting/northing pins the next two fields are the stored
                // coordinates, for example "Chainage,120.5,3.2". Any other Tag is edited by the pin's
                // latitude and longitude. A pin without a Tag throws here.
                switch (mapObject.SelectedPin.Tag.ToString().Split(',')[0])
                {
                    //Edit chainage, station or meterage pin
                    case "Chainage":
                    case "Station":
                    case "Meterage":
                        var getCh = mapObject.SelectedPin.Tag.ToString().Split(',');
                        alignmentWorkspace.internationalDisplay = "Chainage";
                        // Editing a chainage-type pin forces the international display to
                        // Chainage, on the workspace and through picker index 0, before
                        // updateInternational runs.
                        pickerInternational.SelectedIndex = 0;
                        updateInternational();

                        // The pin's own position, converted to easting/northing, is used to look
                        // up its chainage below.
                        var ENLPinCh =
                                alignmentWorkspace.helper.ENLFromLatLongAlt(
                                                                            mapObject.SelectedPin.Position.Latitude,
                                                                            mapObject.SelectedPin.Position.Longitude,
                                                                            0,
                                                                            0, 0, 0,
                                                                            alignmentWorkspace.transformation);

                        pickerLines.SelectedIndex = -1;
                        labelCurLines.Text = "None Selected";
                        entryPinID.Text =
                                mapObject.SelectedPin.Id.ToString();
                        entryPinNote.Text =
                                mapObject.SelectedPin.Label;
                        // X and Y are first filled from the Tag: "Chainage,120.5,3.2" gives
                        // getDecimalDisplay(120.5) and getDecimalDisplay(3.2). Both are then
                        // overwritten by the chainage and offset computed from the pin's position.
                        entryPinX.Text =
                                getDecimalDisplay(double.Parse(getCh[1]));
                        entryPinY.Text =
                                getDecimalDisplay(double.Parse(getCh[2]));
                        entryPinNote.Text =
                                mapObject.SelectedPin.Label;
                        entryPinID.Text =
                                mapObject.SelectedPin.Id.ToString();

                        eGetCh = new nrgVector2
                        {
                            X = ENLPinCh.Key,
                            Y = ENLPinCh.Value
                        };
                        nrgAlignmentVector5 v = new nrgAlignmentVector5();
                        alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(
                                    eGetCh, ref v);
                        //Create the chainage in the correct format
                        switch (getCh[0])
                        {
                            // Only the Chainage type uses the 10+000 form when chainageFormat is
                            // on. Station and Meterage always show the plain number to four
                            // decimals.
                            case "Chainage":
                                if (alignmentWorkspace.chainageFormat)
                                {
                                    entryPinX.Text = setChainage(v.chainage.ToString("0.0000"));
                                }

                                else
                                {
                                    entryPinX.Text = v.chainage.ToString("0.0000");
                                }

                                break;

                            case "Station":
                                entryPinX.Text = v.chainage.ToString("0.0000");
                                break;

                            case "Meterage":

                                entryPinX.Text = v.chainage.ToString("0.0000");
                                break;
                        }

                        entryPinY.Text = v.offset.ToString("0.0000");
                        // The type taken from the Tag becomes both the editor's pin type and the X
                        // field title.
                        labelCurPinType.Text = getCh[0];
                        titlePinX.Text = getCh[0];
                        titlePinY.Text = "Offset";
                        buttonCreatePin.Text = "Save";

                        break;
                    //Edit easting northing pin
                    case "Easting Northing":
                        // For easting/northing pins, the values come from Tag fields 1 and 2
                        // rather than from the pin's position.
                        eGetCh = new nrgVector2
                        {
                            X = double.Parse(mapObject.SelectedPin.Tag.ToString().Split(',')[1]),
                            Y = double.Parse(mapObject.SelectedPin.Tag.ToString().Split(',')[2])
                        };
                        nrgAlignmentVector5 v1 = new nrgAlignmentVector5();
                        alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(
                                                                                      eGetCh, ref v1);
                        //Correct the small rounding error
                        if (Math.Abs(v1.offset) < 0.001)
                        {
                            v1.offset = 0;
                        }

                        pickerLines.SelectedIndex = -1;
                        labelCurLines.Text = "None Selected";

                        var listEGetCh =
                                mapObject.SelectedPin.Tag.ToString().Split(',')[1];

                        var listNGetCh =
                                mapObject.SelectedPin.Tag.ToString().Split(',')[2];

                        // The stored easting and northing are shown with the chosen decimal
                        // places.
                        entryPinX.Text =
                                getDecimalDisplay(double.Parse(listEGetCh));

                        entryPinY.Text =
                                getDecimalDisplay(double.Parse(listNGetCh));

                        entryPinID.Text =
                                mapObject.SelectedPin.Id.ToString();

                        entryPinNote.Text =
                                mapObject.SelectedPin.Label;

                        labelCurPinType.Text = "Easting Northing";
                        titlePinX.Text = "Easting";
                        titlePinY.Text = "Northing";
                        buttonCreatePin.Text = "Save";

                        break;
                    //Edit latitude longitude pin, and any pin whose Tag has no type
                    case "Latitude Longitude":
                    default:
                        // Latitude/longitude pins are edited by position. The postcode labels are
                        // filled first by an awaited lookup.
                        var getPosition = new Position(
                                mapObject.SelectedPin.Position.Latitude,
                                mapObject.SelectedPin.Position.Longitude);

                        // As with the postcode button, a failed lookup is shown as an alert and the
                        // edit goes on.
                        try
                        {
                            var postCode = await App.PostCodeSearch.getPostCode(mapObject.SelectedPin.Position.Latitude, mapObject.SelectedPin.Position.Longitude);
                            labelPinPostcode.Text = postCode;
                            labelLandPinPostcode.Text = postCode;
                        }
                        catch (Exception)
                        {
                            DisplayAlert("Error", "Failed to retrieve postcode", "Ok");
                        }
                        pickerLines.SelectedIndex = -1;
                        labelCurLines.Text = "None Selected";

                        entryPinID.Text =
                                mapObject.SelectedPin.Id.ToString();

                        // Latitude and longitude use six decimals.
                        entryPinX.Text = getPosition.Latitude.ToString("0.000000");
                        entryPinY.Text = getPosition.Longitude.ToString("0.000000");

                        entryPinNote.Text =
                                mapObject.SelectedPin.Label;
                        labelCurPinType.Text = "Latitude Longitude";
                        titlePinX.Text = "Latitude";
                        titlePinY.Text = "Longitude";
                        buttonCreatePin.Text = "Save";

                        break;
                }

                // The panel was made visible at the top of this handler, so this flip leaves it
                // hidden once the editor is filled.
                gridPinButtonPanel.IsVisible = !gridPinButtonPanel.IsVisible;
            };

            buttonNRGIcon.Clicked += (sender, args) =>
            {
                // Opens a fixed web address in the device's browser.
                Device.OpenUri(new Uri("http://www.vendor.example/"));
            };

            buttonPinDropDown.Clicked += (sender, args) =>
                    {
                        // Pin drop-down. Opening it shows the pin buttons, closes the pin editor
                        // and switches to the up arrow; closing it hides the pin buttons and
                        // switches back to the down arrow.
                        if (!gridPinButtonPanel.IsVisible)
                        {
                            buttonFile.IsVisible = true;
                            gridMapPanel.IsVisible = true;
                            gridPinButtonPanel.IsVisible = true;
                            gridEditPinPanel.IsVisible = false;
                            buttonPinDropDown.Image = "DropUpSmall.png";
                        }

                        else
                        {
                            buttonFile.IsVisible = true;
                            gridPinButtonPanel.IsVisible = false;
                            gridMapPanel.IsVisible = true;
                            buttonPinDropDown.Image = "DropDownSmall.png";
                        }
                    };

            gridPinButtonPanel.Unfocused += (sender, args) =>
                    {
                        // The pin button panel hides when it loses focus.
                        gridPinButtonPanel.IsVisible = false;
                    };

            buttonOpenMaps.Clicked += (sender, args) =>
            {
                try
                {
                    // Opens navigation to the map centre. Android gets a google.navigation: URI
                    // and iOS an Apple Maps address with the centre as the destination; other
                    // platforms do nothing. Coordinates use six decimals, and String.Format
                    // receives a finished string with no placeholders.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            Device.OpenUri(new Uri(String.Format("google.navigation:q=" + mapObject.CameraPosition.Target.Latitude.ToString("0.000000") + "," + mapObject.CameraPosition.Target.Longitude.ToString("0.000000"))));
                            break;

                        case Device.iOS:
                            Device.OpenUri(new Uri(String.Format("http://maps.apple.com/?daddr=" + mapObject.CameraPosition.Target.Latitude.ToString("0.000000") + "," + mapObject.CameraPosition.Target.Longitude.ToString("0.000000"))));
                            break;
                    }
                }

                catch
                {
                    // Any failure to launch shows a single alert.
                    DisplayAlert("Error", "Failed to launch Google Maps", "Ok");
                }
            };

            buttonLoadManual.Clicked += (sender, args) =>
            {
                // Opens the user manual, a PDF at a fixed address.
                Device.OpenUri(new Uri(String.Format("http://www.vendor.example/downloads/alignmentviewer.pdf")));
            };

            buttonLandscapeFile.Clicked += (sender, args) =>
            {
                // Landscape settings button. Closing settings shows again whichever landscape
                // coordinate grid is still a child of gridMain and restores the coordinate
                // buttons. Opening settings hides all four grids and those buttons.
                if (gridFileContent.IsVisible)
                {
                    // As in portrait, leaving settings with the line selector open applies the
                    // line choices.
                    if (gridLinesSelector.IsVisible)
                    {
                        gridLinesSelector.IsVisible = false;
                        gridColorPicker.IsVisible = false;
                        gridSimpleColorPicker.IsVisible = false;
                        setLines();
                    }
                    // The coordinate buttons keep at most one landscape grid inside gridMain, so
                    // the first match is the one to show again.
                    if (gridMain.Children.Contains(gridLandscapeChainage))
                    {
                        gridLandscapeChainage.IsVisible = true;
                    }
                    else if (gridMain.Children.Contains(gridLandscapeEN))
                    {
                        gridLandscapeEN.IsVisible = true;
                    }
                    else if (gridMain.Children.Contains(gridLandscapeLL))
                    {
                        gridLandscapeLL.IsVisible = true;
                    }
                    else if (gridMain.Children.Contains(gridLandscapePcode))
                    {
                        gridLandscapePcode.IsVisible = true;
                    }

                    gridFileContent.IsVisible = false;
                    buttonLandscapeChOff.IsVisible = true;
                    buttonLandscapeEN.IsVisible = true;
                    buttonLandscapeFile.Image = "SettingsIcon.png";
                    buttonLandscapeLL.IsVisible = true;
                    buttonLandscapePcode.IsVisible = true;
                    hidePickers();
                    labelTextData.IsVisible = true;
                    labelLandAcc.IsVisible = true;
                }

                else
                {
                    gridLandscapeChainage.IsVisible = false;
                    gridLandscapeEN.IsVisible = false;
                    gridLandscapeLL.IsVisible = false;
                    gridLandscapePcode.IsVisible = false;
                    gridFileContent.IsVisible = true;
                    buttonLandscapeChOff.IsVisible = false;
                    buttonLandscapeEN.IsVisible = false;
                    buttonLandscapeFile.Image = "Back.png";
                    buttonLandscapeLL.IsVisible = false;
                    buttonLandscapePcode.IsVisible = false;
                    labelTextData.IsVisible = false;
                    labelLandAcc.IsVisible = false;
                }
            };

            // Landscape chainage button. If its grid is hidden, the visible landscape grid is
            // removed from gridMain and dimmed, and this grid is added and highlighted. A second
            // press removes it again.
            buttonLandscapeChOff.Clicked += (sender, args) =>
            {
                //setup chainage coordinate format

                if (!gridLandscapeChainage.IsVisible)
                {
                    if (gridLandscapeEN.IsVisible)
                    {
                        gridLandscapeEN.IsVisible = false;
                        buttonLandscapeEN.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeEN);
                    }

                    else if (gridLandscapeLL.IsVisible)
                    {
                        gridLandscapeLL.IsVisible = false;
                        buttonLandscapeLL.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeLL);
                    }
                    else if (gridLandscapePcode.IsVisible)
                    {
                        gridLandscapePcode.IsVisible = false;
                        buttonLandscapePcode.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapePcode);
                    }
                    // Children.Add(view, left, top) puts the grid in column 1, row 0 of gridMain,
                    // the slot the other landscape grids use.
                    gridMain.Children.Add(gridLandscapeChainage, 1, 0);
                    gridLandscapeChainage.IsVisible = true;
                    buttonLandscapeChOff.Opacity = 1;
                    //Setup the chainage input boxes
                    setUpChOffPin();

                    // The selected pin's address switches to chainage format, as with the portrait
                    // button.
                    if (mapObject.SelectedPin != null)
                    {
                        changePinAddres("Chainage");
                    }
                }

                else
                {
                    gridMain.Children.Remove(gridLandscapeChainage);
                    gridLandscapeChainage.IsVisible = false;
                    buttonLandscapeChOff.Opacity = 0.5;
                }
            };

            // Landscape easting/northing button. It follows the same swap rule as the chainage
            // button, for the easting/northing grid.
            buttonLandscapeEN.Clicked += (sender, args) =>
            {
                //setup easting northing coordinate format
                if (!gridLandscapeEN.IsVisible)
                {
                    if (gridLandscapeChainage.IsVisible)
                    {
                        gridLandscapeChainage.IsVisible = false;
                        buttonLandscapeChOff.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeChainage);
                    }

                    else if (gridLandscapeLL.IsVisible)
                    {
                        gridLandscapeLL.IsVisible = false;
                        buttonLandscapeLL.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeLL);
                    }
                    else if (gridLandscapePcode.IsVisible)
                    {
                        gridLandscapePcode.IsVisible = false;
                        buttonLandscapePcode.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapePcode);
                    }
                    gridMain.Children.Add(gridLandscapeEN, 1, 0);
                    gridLandscapeEN.IsVisible = true;
                    buttonLandscapeEN.Opacity = 1;

                    // Setup the easting northing input boxes
                    setUpENPin();

                    if (mapObject.SelectedPin != null)
                    {
                        changePinAddres("Easting Northing");
                    }
                }

                else
                {
                    gridMain.Children.Remove(gridLandscapeEN);
                    gridLandscapeEN.IsVisible = false;
                    buttonLandscapeEN.Opacity = 0.5;
                }
            };

            // Landscape latitude/longitude button. It follows the same swap rule.
            buttonLandscapeLL.Clicked += (sender, args) =>
            {
                //setup latitude longitude coordinate format
                if (!gridLandscapeLL.IsVisible)
                {
                    if (gridLandscapeChainage.IsVisible)
                    {
                        gridLandscapeChainage.IsVisible = false;
                        buttonLandscapeChOff.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeChainage);
                    }

                    else if (gridLandscapeEN.IsVisible)
                    {
                        gridLandscapeEN.IsVisible = false;
                        buttonLandscapeEN.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeEN);
                    }
                    else if (gridLandscapePcode.IsVisible)
                    {
                        gridLandscapePcode.IsVisible = false;
                        buttonLandscapePcode.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapePcode);
                    }
                    gridMain.Children.Add(gridLandscapeLL, 1, 0);
                    gridLandscapeLL.IsVisible = true;
                    buttonLandscapeLL.Opacity = 1;
                    //Setup the latitude longitude input boxes
                    setUpLLPin();

                    if (mapObject.SelectedPin != null)
                    {
                        changePinAddres("Latitude Longitude");
                    }
                }

                else
                {
                    gridMain.Children.Remove(gridLandscapeLL);
                    gridLandscapeLL.IsVisible = false;
                    buttonLandscapeLL.Opacity = 0.5;
                }
            };

            // Landscape postcode button. It follows the same swap rule, then looks up a postcode
            // for the pin labels' position.
            buttonLandscapePcode.Clicked += async (sender, args) =>
            {
                //setup postcode coordinate format
                if (!gridLandscapePcode.IsVisible)
                {
                    if (gridLandscapeChainage.IsVisible)
                    {
                        gridLandscapeChainage.IsVisible = false;
                        buttonLandscapeChOff.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeChainage);
                    }

                    else if (gridLandscapeEN.IsVisible)
                    {
                        gridLandscapeEN.IsVisible = false;
                        buttonLandscapeEN.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeEN);
                    }
                    else if (gridLandscapeLL.IsVisible)
                    {
                        gridLandscapeLL.IsVisible = false;
                        buttonLandscapeLL.Opacity = 0.5;
                        gridMain.Children.Remove(gridLandscapeLL);
                    }
                    gridMain.Children.Add(gridLandscapePcode, 1, 0);
                    gridLandscapePcode.IsVisible = true;
                    buttonLandscapePcode.Opacity = 1;

                    //Setup the latitude longitude input boxes
                    setUpLLPin();

                    if (mapObject.SelectedPin != null)
                    {
                        changePinAddres("Latitude Longitude");
                    }

                    // Unparsable pin labels give 0, so the lookup then runs for latitude 0,
                    // longitude 0.
                    double getLatitude, getLongitude;
                    double.TryParse(labelLat.Text, out getLatitude);
                    double.TryParse(labelLong.Text, out getLongitude);

                    try
                    {
                        var postCode = await App.PostCodeSearch.getPostCode(getLatitude, getLongitude);
                        labelPcode.Text = postCode;
                        labelLandPcode.Text = postCode;
                    }

                    catch
                    {
                        // A failed lookup shows an alert and leaves the postcode labels unchanged.
                        DisplayAlert("Error", "Failed to retrieve postcode", "Ok");
                    }
                }

                else
                {
                    gridMain.Children.Remove(gridLandscapePcode);
                    gridLandscapePcode.IsVisible = false;
                    buttonLandscapePcode.Opacity = 0.5;
                }
            };

            //Toggles the cross-section view on an off
            buttonCrossSection.Clicked += (sender, args) =>
                    {
                        //Check if toggling to not proccess the cross-section
                        if (labelCrossSection.Text == "Enabled")
                        {
                            // The label text decides the direction. Turning off clears the flag,
                            // removes the view and saves the flag; turning on does the same with
                            // createCrossSection.
                            alignmentWorkspace.crossSection = false;
                            labelCrossSection.Text = "Disabled";
                            removeCrossSection();
                            CrossSettings.Current.AddOrUpdateValue("crossSection", alignmentWorkspace.crossSection);

                        }

                        else if (labelCrossSection.Text == "Disabled")
                        {
                            alignmentWorkspace.crossSection = true;
                            labelCrossSection.Text = "Enabled";
                            createCrossSection();
                            CrossSettings.Current.AddOrUpdateValue("crossSection", alignmentWorkspace.crossSection);
                        }

                    };

            // All cross-section drawing goes through OnCanvasViewPaintSurface.
            canvasView.PaintSurface += OnCanvasViewPaintSurface;

            //Double tap Gesture recognizer
            var tapGestureRecogniser2 = new TapGestureRecognizer();
            tapGestureRecogniser2.NumberOfTapsRequired = 2;
            canvasView.GestureRecognizers.Add(tapGestureRecogniser2);
            tapGestureRecogniser2.Tapped += (object sender, EventArgs args) =>
            {
                // A double tap resets the cross-section pan and zoom to the identity and redraws,
                // unless the view is locked.
                if (!alignmentWorkspace.locked)
                {
                    scale.scaleX = 1.0;
                    scale.scaleY = 1.0;
                    scale.transX = 0.0;
                    scale.transY = 0.0;
                    x = 0;
                    y = 0;
                    xOffset = 0;
                    yOffset = 0;
                    currentScale = 1.0;
                    redrawCanvas();
                }

            };

            //Up Down Arrow Gesture recognizer
            var tapGestureRecogniserMenus = new TapGestureRecognizer();
            tapGestureRecogniserMenus.NumberOfTapsRequired = 1;
            // Menu header taps. The tapped StackLayout holds the arrow button at child 1. Its
            // grandparent holds the section body at child 1, whose ClassId names the settings key.
            // The body is shown or hidden, the arrow swapped, and "1" or "0" saved.
            tapGestureRecogniserMenus.Tapped += (object sender, EventArgs args) =>
            {
                //Get the stack that holds the image and label
                StackLayout child = (StackLayout)sender;

                // The cast needs the header's grandparent to be a StackLayout; any other layout
                // throws InvalidCastException here.
                StackLayout nextParent = (StackLayout)child.Parent.Parent;

                Button arrowButton = (Button)child.Children[1];

                // The arrow's image name holds the state: DropUp means the section is expanded and
                // DropDown means it is collapsed.
                if ((string)arrowButton.Image == "DropUp.png")
                {
                    if (nextParent.Children[1].ClassId == "file")
                    {
                        CrossSettings.Current.AddOrUpdateValue("fileExpanded", "0");
                    }

                    else if (nextParent.Children[1].ClassId == "settings")
                    {
                        CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "0");
                    }

                    else if (nextParent.Children[1].ClassId == "map")
                    {
                        CrossSettings.Current.AddOrUpdateValue("mapExpanded", "0");
                    }

                    else if (nextParent.Children[1].ClassId == "crossSection")
                    {
                        CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "0");
                    }
                    nextParent.Children[1].IsVisible = false;
                    arrowButton.Image = "DropDown.png";

                }

                else if ((string)arrowButton.Image == "DropDown.png")
                {
                    if (nextParent.Children[1].ClassId == "file")
                    {
                        CrossSettings.Current.AddOrUpdateValue("fileExpanded", "1");
                    }

                    else if (nextParent.Children[1].ClassId == "settings")
                    {
                        CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "1");
                    }

                    else if (nextParent.Children[1].ClassId == "map")
                    {
                        CrossSettings.Current.AddOrUpdateValue("mapExpanded", "1");
                    }

                    else if (nextParent.Children[1].ClassId == "crossSection")
                    {
                        CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "1");
                    }

                    nextParent.Children[1].IsVisible = true;
                    arrowButton.Image = "DropUp.png";
                }

            };

            // One recognizer serves all four menu headers. The sender tells the handler which
            // header was tapped.
            menu.GestureRecognizers.Add(tapGestureRecogniserMenus);
            menu1.GestureRecognizers.Add(tapGestureRecogniserMenus);
            menu2.GestureRecognizers.Add(tapGestureRecogniserMenus);
            menu3.GestureRecognizers.Add(tapGestureRecogniserMenus);

            //Pan gesture recognizer for portrait panning
            var panGesture =
                    new PanGestureRecognizer();
            // Pan and pinch on the portrait cross-section canvas go to their own handlers.
            panGesture.PanUpdated += PanGesture_PanUpdated;
            canvasView.GestureRecognizers.Add(panGesture);

            //Setup the pinch GestureRecognizer for portrait

            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += PinchGesture_PinchUpdated;
            canvasView.GestureRecognizers.Add(pinchGesture);

            // The landscape grids' recognizers are cleared before the shared ones are added, so
            // each grid ends up with only the double tap and one-finger pan below.
            gridLandscapeChainage.GestureRecognizers.Clear();
            gridLandscapeEN.GestureRecognizers.Clear();
            gridLandscapeLL.GestureRecognizers.Clear();
            gridLandscapePcode.GestureRecognizers.Clear();

            //double tap gesture recognizer for landscape
            var tapGestureRecogniserLand = new TapGestureRecognizer();
            tapGestureRecogniserLand.NumberOfTapsRequired = 2;
            // Double tap on a landscape grid. A scaled grid goes back to scale 1 with no
            // translation and a top-left anchor. A grid at scale 1 is enlarged to fill the map
            // panel.
            tapGestureRecogniserLand.Tapped += (object sender, EventArgs args) =>
            {
                Grid grid = (Grid)sender;
                //Reset
                if (grid.Scale != 1)
                {
                    grid.Scale = 1;
                    grid.TranslationX = 0;
                    grid.TranslationY = 0;
                    grid.AnchorX = 0;
                    grid.AnchorY = 0;
                }

                //Zoom in
                else if (grid.Scale == 1)
                {
                    //Sets the scaling to fit automatically to the width
                    grid.Scale = gridMapPanel.Width / grid.Width;

                    //Sets the scaling to fit the height if the abs(height change) is less than (width change)
                    if ((grid.Scale * grid.Height) > gridMapPanel.Height)
                    {
                        // The width fit is tried first; if the result is too tall, the height
                        // decides. With a panel of 800×500 and a grid of 400×300, the width gives
                        // 2, and 2 × 300 = 600 > 500, so the scale becomes 500/300 ≈ 1.67.
                        grid.Scale = gridMapPanel.Height / grid.Height;
                    }

                    grid.TranslationX = 0;
                    grid.TranslationY = 0;
                    // A centre anchor makes the grid scale about its middle.
                    grid.AnchorX = 0.5;
                    grid.AnchorY = 0.5;
                }

            };

            gridLandscapeChainage.GestureRecognizers.Add(tapGestureRecogniserLand);
            gridLandscapeEN.GestureRecognizers.Add(tapGestureRecogniserLand);
            gridLandscapeLL.GestureRecognizers.Add(tapGestureRecogniserLand);
            gridLandscapePcode.GestureRecognizers.Add(tapGestureRecogniserLand);

            var panGestureLand =
                    new PanGestureRecognizer();
            panGestureLand.PanUpdated += PanLandGesture_PanUpdated;
            // The landscape pan only reacts to one finger. The handler is shared by all four
            // grids.
            panGestureLand.TouchPoints = 1;
            gridLandscapeChainage.GestureRecognizers.Add(panGestureLand);
            gridLandscapeEN.GestureRecognizers.Add(panGestureLand);
            gridLandscapeLL.GestureRecognizers.Add(panGestureLand);
            gridLandscapePcode.GestureRecognizers.Add(panGestureLand);

            // Create the sliders and fire off the ValueChanged events
            sliderR.ValueChanged += (sender, args) =>
                    {
                        // Each slider rounds its value into its entry, reads all three entries
                        // back as numbers and rebuilds the preview colour and the hex text.
                        // Color.FromRgb takes doubles from 0 to 1, hence the division by 255: 128
                        // becomes about 0.502.
                        entryR.Text = Math.Round(sliderR.Value).ToString();
                        double tempR = Convert.ToDouble(entryR.Text);
                        double tempG = Convert.ToDouble(entryG.Text);
                        double tempB = Convert.ToDouble(entryB.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0, tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values
                    };

            sliderG.ValueChanged += (sender, args) =>
                    {
                        entryG.Text = Math.Round(sliderG.Value).ToString();
                        double tempR = Convert.ToDouble(entryR.Text);
                        double tempG = Convert.ToDouble(entryG.Text);
                        double tempB = Convert.ToDouble(entryB.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0, tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values
                    };

            sliderB.ValueChanged += (sender, args) =>
                    {
                        entryB.Text = Math.Round(sliderB.Value).ToString();
                        double tempR = Convert.ToDouble(entryR.Text);
                        double tempG = Convert.ToDouble(entryG.Text);
                        double tempB = Convert.ToDouble(entryB.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0, tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values
                    };

            //Methods to handle unfocused events on the RGB entry boxes
            entryR.Unfocused += (sender, args) =>
                    {
                        double tempR = -999;
                        // double.TryParse writes 0 on failure, so "abc" becomes 0. The value is
                        // then clamped to 0–255, so "300" becomes 255. The slider, the entry, the
                        // preview and the hex field are all set from the clamped value.
                        double.TryParse(entryR.Text, out tempR);
                        if (tempR < 0)
                        {
                            tempR = 0;
                        }

                        else if (tempR > 255)
                        {
                            tempR = 255;
                        }
                        // Setting the slider raises its ValueChanged when the value differs, and
                        // that handler rounds the value and rewrites the entry again.
                        sliderR.Value = tempR;
                        entryR.Text = tempR.ToString();
                        double tempG = Convert.ToDouble(entryG.Text);
                        double tempB = Convert.ToDouble(entryB.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0,
                                                                   tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values
                    };

            entryG.Unfocused += (sender, args) =>
                    {
                        double tempG = -999;
                        // Green is checked and clamped the same way as red.
                        double.TryParse(entryG.Text, out tempG);
                        if (tempG < 0)
                        {
                            tempG = 0;
                        }

                        else if (tempG > 255)
                        {
                            tempG = 255;
                        }
                        sliderG.Value = tempG;
                        entryG.Text = tempG.ToString();
                        double tempR = Convert.ToDouble(entryR.Text);
                        double tempB = Convert.ToDouble(entryB.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0,
                                                                   tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values

                    };

            entryB.Unfocused += (sender, args) =>
                    {
                        double tempB = -999;
                        // Blue is checked and clamped the same way as red.
                        double.TryParse(entryB.Text, out tempB);
                        if (tempB < 0)
                        {
                            tempB = 0;
                        }

                        else if (tempB > 255)
                        {
                            tempB = 255;
                        }
                        sliderB.Value = tempB;
                        entryB.Text = tempB.ToString();
                        double tempR = Convert.ToDouble(entryR.Text);
                        double tempG = Convert.ToDouble(entryG.Text);
                        colorFrame.BackgroundColor = Color.FromRgb(tempR / 255.0, tempG / 255.0,
                                                                   tempB / 255.0);
                        entryHex.Text = rgbToHex(tempR, tempG, tempB); // hex color is the field $ then hex values

                    };

            buttonR.Clicked += (sender, args) =>
                    {
                        // The R, G and B buttons only focus their entries.
                        entryR.Focus();
                    };

            buttonG.Clicked += (sender, args) =>
                    {
                        entryG.Focus();
                    };

            buttonB.Clicked += (sender, args) =>
                    {
                        entryB.Focus();
                    };

            buttonColorSelect.Clicked += (sender, args) =>
                    {
                        // Confirming a colour returns to the line list and paints the edited row's
                        // colour button. This handler does not save the colour.
                        gridColorPicker.IsVisible = false;
                        gridLinesList.IsVisible = true;

                        // curLineID picks the row being edited. Child 3 of that row (child 1 of row 0)
                        // is its colour button, which takes the hex colour from the picker.
                        var grid = listLineGrid[curLineID];
                        var buttonColor = (grid.Children[curLineID == 0 ? 1 : 3] as Button);
                        buttonColor.BackgroundColor = Color.FromHex(entryHex.Text);
                    };

            buttonConfirmLine.Clicked += (sender, args) =>
                   {
                       //Apply the the cross-section view here
                       setLines();
                   };

            buttonMoreColors.Clicked += (sender, args) =>
                    {
                        // "More colours" swaps the simple picker for the full RGB picker. Both
                        // back buttons return to the line list.
                        gridSimpleColorPicker.IsVisible = false;
                        gridColorPicker.IsVisible = true;
                    };

            colorPickerBack.Clicked += (sender, args) =>
                    {
                        gridColorPicker.IsVisible = false;
                        gridLinesList.IsVisible = true;
                    };

            colorSimplePickerBack.Clicked += (sender, args) =>
                    {
                        gridSimpleColorPicker.IsVisible = false;
                        gridLinesList.IsVisible = true;
                    };

            buttonCrossSectionCenter.Clicked += (sender, args) =>
                    {
                        // Reset
                        if (!alignmentWorkspace.locked)
                        {
                            scale.scaleX = 1.0;
                            scale.scaleY = 1.0;
                            scale.transX = 0.0;
                            scale.transY = 0.0;
                            x = 0;
                            y = 0;
                            xOffset = 0;
                            yOffset = 0;
                            currentScale = 1.0;
                            redrawCanvas();
                        }

                        else
                        {
                            DisplayAlert("Error", "The cross-section cannot be reset when it is locked", "Ok");
                        }
                    };

            buttonInternationalFormat.Clicked += (sender, args) =>
                    {
                        pickerFormat.Focus();
                    };

            pickerFormat.SelectedIndexChanged += (sender, args) =>
                    {
                        // International Format chage (10+000 or 10000)
                        if (pickerFormat.SelectedIndex != -1)
                        {
                            // "10000" sets the plain format and "10+000" the setChainage format.
                            // Outside the search menu, updateChainageAndOffset redraws everything.
                            // Inside it, only the chainage entry is recomputed for the map centre,
                            // or both entries show "????" when there is no chainage.
                            if (pickerFormat.SelectedItem.ToString() == "10000")
                            {
                                alignmentWorkspace.chainageFormat = false;
                                //Update map display
                                if (!gridSearchMenu.IsVisible)
                                {
                                    updateChainageAndOffset();
                                }

                                else if (gridSearchMenu.IsVisible)
                                {
                                    var ENL =
                                            alignmentWorkspace.helper.ENLFromLatLongAlt(
                                                                                        mapObject.CameraPosition.Target.Latitude,
                                                                                        mapObject.CameraPosition.Target.Longitude, 0, 0, 0, 0,
                                                                                        alignmentWorkspace.transformation);

                                    nrgVector2 e = new nrgVector2
                                    {
                                        X = ENL.Key,
                                        Y = ENL.Value
                                    };
                                    nrgAlignmentVector5 v = new nrgAlignmentVector5();
                                    var canGet = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(e, ref v);

                                    if (canGet)
                                    {
                                        entryCh.Text = getDecimalDisplay(v.chainage);
                                    }

                                    else
                                    {
                                        entryCh.Text = "????";
                                        entryOff.Text = "????";
                                    }
                                }

                                labelCurFormat.Text = "10000";
                            }

                            else if (pickerFormat.SelectedItem.ToString() == "10+000")
                            {
                                alignmentWorkspace.chainageFormat = true;
                                //Update map display
                                if (!gridSearchMenu.IsVisible)
                                {
                                    updateChainageAndOffset();
                                }

                                else if (gridSearchMenu.IsVisible)
                                {
                                    var ENL =
                                            alignmentWorkspace.helper.ENLFromLatLongAlt(
                                                                                        mapObject.CameraPosition.Target.Latitude,
                                                                                        mapObject.CameraPosition.Target.Longitude, 0, 0, 0, 0,
                                                                                        alignmentWorkspace.transformation);
                                    var e = new nrgVector2
                                    {

                                        X = ENL.Key,
                                        Y = ENL.Value
                                    };
                                    nrgAlignmentVector5 v = new nrgAlignmentVector5();
                                    bool canGet = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(e, ref v);

                                    if (canGet)
                                    {
                                        // As in the camera handler, the chainage is rounded to the
                                        // decimal places first and then put into 10+000 form.
                                        entryCh.Text = setChainage(getDecimalDisplay(v.chainage));
                                    }

                                    else
                                    {
                                        entryCh.Text = "????";
                                        entryOff.Text = "????";
                                    }
                                }

                                labelCurFormat.Text = "10+000";
                            }

                            // Saved under "internationalFormat" as the chainageFormat boolean:
                            // true for 10+000.
                            CrossSettings.Current.AddOrUpdateValue("internationalFormat", alignmentWorkspace.chainageFormat);
                        }
                    };

            //Toggles the scale on and off
            buttonScale.Clicked += (sender, args) =>
                    {
                        // The scale axes are toggled by the label text. Each branch stores the
                        // flag and saves it before calling disableScale or enableScale.
                        if (labelCurScale.Text == "Enabled")
                        {
                            labelCurScale.Text = "Disabled";
                            alignmentWorkspace.scale = false;
                            CrossSettings.Current.AddOrUpdateValue("scale", false);
                            disableScale();
                        }

                        else if (labelCurScale.Text == "Disabled")
                        {
                            labelCurScale.Text = "Enabled";
                            alignmentWorkspace.scale = true;
                            CrossSettings.Current.AddOrUpdateValue("scale", true);
                            enableScale();
                        }

                    };

            buttonVertExag.Clicked += (sender, args) =>
                    {
                        entryVertExag.Focus();
                    };

            buttonDistance.Clicked += (sender, args) =>
                    {
                        entryDistance.Focus();
                    };

            buttonMapStatus.Clicked += (sender, args) =>
            {
                // The map can only be hidden in landscape mode or while the cross-section is
                // shown; otherwise a notice is shown and nothing changes.
                if (!alignmentWorkspace.landscape && !gridCrossection.IsVisible)
                {
                    DisplayAlert("Notice", "The map can only be disabled when landscape mode or cross-section view are enabled", "Ok");
                    return;
                }
                // Hiding gives row 0 a height of 0 and row 1 the rest. Showing gives the map all
                // the height, or half of it when the cross-section grid is visible. The scale bar
                // parts follow the map's visibility.
                if (labelCurMapStatus.Text == "Enabled")
                {
                    labelCurMapStatus.Text = "Disabled";
                    mapObject.IsVisible = false;
                    gridMapPanel.RowDefinitions.Clear();
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    mapBoxView.IsVisible = false;
                    frameScale.IsVisible = false;
                    labelScale.IsVisible = false;
                    frameScaleLeft.IsVisible = false;
                    frameScaleRight.IsVisible = false;
                    frameScaleCenter.IsVisible = false;
                }

                else if (labelCurMapStatus.Text == "Disabled" && !gridCrossection.IsVisible)
                {
                    labelCurMapStatus.Text = "Enabled";
                    mapObject.IsVisible = true;
                    gridMapPanel.RowDefinitions.Clear();
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
                    getRadius();
                    mapBoxView.IsVisible = true;
                    frameScale.IsVisible = true;
                    labelScale.IsVisible = true;
                    frameScaleLeft.IsVisible = true;
                    frameScaleRight.IsVisible = true;
                    frameScaleCenter.IsVisible = true;
                }

                else if (labelCurMapStatus.Text == "Disabled" && gridCrossection.IsVisible)
                {
                    labelCurMapStatus.Text = "Enabled";
                    mapObject.IsVisible = true;
                    gridMapPanel.RowDefinitions.Clear();
                    // With the cross-section visible, the map and the section each take half the
                    // panel height.
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });
                    gridMapPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });
                    getRadius();
                    mapBoxView.IsVisible = true;
                    frameScale.IsVisible = true;
                    labelScale.IsVisible = true;
                    frameScaleLeft.IsVisible = true;
                    frameScaleRight.IsVisible = true;
                    frameScaleCenter.IsVisible = true;
                }
            };

            //Vertical Exaggeration
            entryVertExag.Focused += (sender, args) =>
                    {
                        buttonVertExag.IsEnabled = false;
                    };

            entryVertExag.Unfocused += (sender, args) =>
                    {
                        double vertTemp = 1;

                        // Vertical exaggeration: text that is not a number resets it to 1. Any
                        // number is accepted, including 0 or a negative one. The value is saved,
                        // and intersections are rebuilt if the cross-section grid is shown.
                        if (!double.TryParse(entryVertExag.Text, out vertTemp))
                        {
                            vertTemp = 1;
                            entryVertExag.Text = vertTemp.ToString();
                        }

                        alignmentWorkspace.vertExag = vertTemp;
                        CrossSettings.Current.AddOrUpdateValue("vertExag", alignmentWorkspace.vertExag);
                        buttonVertExag.IsEnabled = true;

                        if (gridCrossection.IsVisible)
                        {
                            createIntersection();
                        }
                    };

            //Distance change
            entryDistance.Focused += (sender, args) =>
                    {
                        buttonDistance.IsEnabled = false;
                    };

            entryDistance.Unfocused += (sender, args) =>
                    {
                        double distTemp = 0;

                        // Distance: text that is not a number, or a negative number, becomes 0
                        // before saving. The entry text itself is not rewritten.
                        if (!double.TryParse(entryDistance.Text, out distTemp))
                        {
                            distTemp = 0;
                        }

                        else if (distTemp < 0)
                        {
                            distTemp = 0;
                        }

                        alignmentWorkspace.distance = distTemp;
                        CrossSettings.Current.AddOrUpdateValue("distance", alignmentWorkspace.distance);
                        buttonDistance.IsEnabled = true;
                    };

            //Toggle the scale bar on and off
            buttonScaleBar.Clicked += (sender, args) =>
                    {
                        // Scale bar toggle. The label text decides the direction, the flag is
                        // saved, and getRadius runs in both cases.
                        if (labelCurScaleBar.Text == "Enabled")
                        {
                            labelCurScaleBar.Text = "Disabled";
                            alignmentWorkspace.scaleBar = false;
                            CrossSettings.Current.AddOrUpdateValue("scaleBar", false);

                            //get the new measurements
                            getRadius();
                        }

                        else if (labelCurScaleBar.Text == "Disabled")
                        {
                            labelCurScaleBar.Text = "Enabled";
                            alignmentWorkspace.scaleBar = true;
                            CrossSettings.Current.AddOrUpdateValue("scaleBar", true);

                            //get the new measurements
                            getRadius();
                        }
                    };

            buttonScaleUnits.Clicked += (sender, args) =>
                    {
                        pickerUnits.Focus();
                    };

            //Toggles the crosssection window on or off
            buttonEnabledCrossSection.Clicked += (sender, args) =>
                    {
                        //chekcs if the user clicked to show the crosssection view
                        if ((!alignmentWorkspace.crossSection) || (!gridCrossection.IsVisible))
                        {
                            // Shows the cross-section when the flag is off or the grid is hidden,
                            // and hides it otherwise. Unlike the settings toggle, this button does
                            // not save the flag.
                            labelCrossSection.Text = "Enabled";
                            alignmentWorkspace.crossSection = true;
                            createCrossSection();
                        }

                        else if (alignmentWorkspace.crossSection)
                        {
                            labelCrossSection.Text = "Disabled";
                            alignmentWorkspace.crossSection = false;
                            removeCrossSection();
                        }
                    };

            buttonElevation.Clicked += (sender, args) =>
           {
               entryElevation.Focus();
               // InputTransparent stops the overlay button taking taps while the entry has focus.
               // Leaving the entry turns it back off.
               buttonElevation.InputTransparent = true;

           };

            entryElevation.Unfocused += (sender, args) =>
            {
                buttonElevation.InputTransparent = false;
                //If we have a new distance then use it
                double elevationDist = 1;
                // Elevation segment size: unparsable text becomes 1 with a notice, and a valid
                // number gets a notice that the segment size is only a target. Either way, the
                // value is stored as elevationDistance and saved under "elevationSegment".
                if (!double.TryParse(entryElevation.Text, out elevationDist))
                {
                    DisplayAlert("Notice", "That distance was not recognised", "Ok");
                    elevationDist = 1;
                    entryElevation.Text = "1";
                    alignmentWorkspace.elevationDistance = elevationDist;
                    CrossSettings.Current.AddOrUpdateValue("elevationSegment", elevationDist);
                }
                else
                {
                    DisplayAlert("Notice", "Elevation will try to get as close to " + entryElevation.Text + " segment size as possible", "Ok");
                    alignmentWorkspace.elevationDistance = elevationDist;
                    CrossSettings.Current.AddOrUpdateValue("elevationSegment", elevationDist);
                }
            };

            buttonCrossSectionLock.Clicked += (sender, args) =>
                    {
                        // The lock's image name holds its state. Locking calls getOldScale. While
                        // locked, the double tap and the centre button leave the cross-section
                        // scale alone.
                        if ((string)buttonCrossSectionLock.Image == "Unlock.png")
                        {
                            alignmentWorkspace.locked = true;
                            buttonCrossSectionLock.Image = "Lock.png";

                            //Get the old scale
                            getOldScale();
                        }

                        else if ((string)buttonCrossSectionLock.Image == "Lock.png")
                        {
                            alignmentWorkspace.locked = false;
                            buttonCrossSectionLock.Image = "Unlock.png";
                        }
                    };

            buttonCenterSelection.Clicked += (sender, args) =>
                    {
                        pickerCenter.Focus();
                    };

            buttonCrossSectionPause.Clicked += (sender, args) =>
                    {
                        // Pause and play flip toUpdate, and the button image shows which action
                        // comes next.
                        if ((string)buttonCrossSectionPause.Image == "Pause.png")
                        {
                            toUpdate = false;
                            buttonCrossSectionPause.Image = "Play.png";
                        }

                        else if ((string)buttonCrossSectionPause.Image == "Play.png")
                        {
                            toUpdate = true;
                            buttonCrossSectionPause.Image = "Pause.png";
                        }
                    };

            pickerCenter.SelectedIndexChanged += (sender, args) =>
                    {
                        //Main CrossSection Center Method Picker
                        if (pickerCenter.SelectedIndex != -1)
                        {
                            // Choosing centre by offset shows the offset input and saves
                            // centeredByOffset as true. Choosing the mid-point hides the input and
                            // saves false.
                            if (pickerCenter.SelectedItem.ToString() == "Centre by Mid-point")
                            {
                                labelCurCrossSectionCenter.Text = "Centre by Mid-point";
                                gridOffsetCenter.IsVisible = false;

                                alignmentWorkspace.centeredByOffset = false;
                                CrossSettings.Current.AddOrUpdateValue("centeredByOffset", false);
                            }

                            else if (pickerCenter.SelectedItem.ToString() == "Centre by Offset")
                            {
                                labelCurCrossSectionCenter.Text = "Centre by Offset";
                                gridOffsetCenter.IsVisible = true;

                                alignmentWorkspace.centeredByOffset = true;
                                CrossSettings.Current.AddOrUpdateValue("centeredByOffset", true);
                            }
                        }
                    };

            buttonOffsetCenter.Clicked += (sender, args) =>
                    {
                        entryOffsetCenter.Focus();
                        // Same overlay pattern as the elevation entry: the button ignores taps
                        // while the entry is being edited.
                        buttonOffsetCenter.InputTransparent = true;
                    };

            entryOffsetCenter.Unfocused += (sender, args) =>
            {
                buttonOffsetCenter.InputTransparent = false;

                double offsetCenterTemp = 0;

                // Text that is not a number shows an error and puts the previous offsetCenter back
                // into the entry. A valid number is stored and saved.
                if (!double.TryParse(entryOffsetCenter.Text, out offsetCenterTemp))
                {
                    DisplayAlert("Error", "Unrecognized value", "Ok");
                    entryOffsetCenter.Text = alignmentWorkspace.offsetCenter.ToString();
                }

                else
                {
                    alignmentWorkspace.offsetCenter = offsetCenterTemp;
                    CrossSettings.Current.AddOrUpdateValue("offsetCenter", alignmentWorkspace.offsetCenter);
                }
            };

            buttonCrossSectionElevation.Clicked += (sender, args) =>
            {
                // Cross-section elevation only shows the upgrade prompt.
                upgradePrompt();
                return;
            };

            mapObject.SelectedPinChanged += (sender, args) =>
                    {
                        //Update the address of the pin as its moved
                        if (args.SelectedPin != null)
                        {
                            // Pin address format follows the visible panel. Chainage gives
                            // getDecimalDisplay(chainage) + "," + getDecimalDisplay(offset), or
                            // "????,????" when the lookup fails. Easting/northing gives both
                            // values with the chosen decimals. Latitude/longitude and postcode
                            // panels give six-decimal coordinates. With no such panel visible, the
                            // address is not changed.
                            if (gridChainagePanel.IsVisible || gridChainageSearch.IsVisible || gridLandscapeChainage.IsVisible)
                            {
                                var ENL = alignmentWorkspace.helper.ENLFromLatLongAlt(args.SelectedPin.Position.Latitude,
                                          args.SelectedPin.Position.Longitude,
                                          0,
                                          0, 0, 0,
                                          alignmentWorkspace.transformation);
                                var e2 = new nrgVector2
                                {

                                    X = ENL.Key,
                                    Y = ENL.Value
                                };
                                nrgAlignmentVector5 v = new nrgAlignmentVector5();
                                bool canGet = alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(e2, ref v);
                                if (canGet)
                                {
                                    args.SelectedPin.Address = getDecimalDisplay(v.chainage) + "," +
                                                               getDecimalDisplay(v.offset);

                                }

                                else
                                {
                                    args.SelectedPin.Address = "????,????";
                                }
                            }

                            else if (gridENPanel.IsVisible || gridENSearch.IsVisible || gridLandscapeEN.IsVisible)
                            {
                                var ENL = alignmentWorkspace.helper.ENLFromLatLongAlt(
                                          args.SelectedPin.Position.Latitude,
                                          args.SelectedPin.Position.Longitude,
                                          0,
                                          0, 0, 0,
                                          alignmentWorkspace.transformation);

                                args.SelectedPin.Address = getDecimalDisplay(ENL.Key) + "," +
                                                           getDecimalDisplay(ENL.Value);
                            }

                            //Latitude Longitude or postcode
                            else if (gridLatLongPanel.IsVisible || gridLatLongSearch.IsVisible || gridPcodePanel.IsVisible || gridPcodeSearch.IsVisible || gridLandscapePcode.IsVisible || gridLandscapeLL.IsVisible)
                            {
                                // The empty string at the start makes the whole expression a
                                // string concatenation.
                                args.SelectedPin.Address = "" + args.SelectedPin.Position.Latitude.ToString("0.000000")
                                                           + "," +
                                                           args.SelectedPin.Position.Longitude.ToString("0.000000");
                            }
                        }
                    };


            //Scale Bar lengths
            gridScaleBar.Margin = new Thickness(0, 20 * App.density, 0, 0);
            //Rezise event handling
            canvasView.SizeChanged += (object sender, EventArgs args) =>
                    {
                        // The scale canvases only repaint while the scale is on. Each repaint flag
                        // is raised before its InvalidateSurface, so the next paint of that canvas
                        // finds it set.
                        if (alignmentWorkspace.scale)
                        {
                            yrepaint = true;
                            yScaleCanvasView.InvalidateSurface();
                            xrepaint = true;
                            xScaleCanvasView.InvalidateSurface();
                        }
                    };

            //Geolocator
            currentWorkspace.locator.PositionChanged += UpdatePosition;

            // Landscape grid size changes. The grid is only ever shrunk to fit the map panel,
            // width first and then height. With a panel 600 wide and a grid 700 wide at scale 1,
            // 700 >= 600, so the scale becomes 600/700 ≈ 0.857.
            gridLandscapeChainage.SizeChanged += (sender, args) =>
            {
                Grid grid = (Grid)sender;
                //Rescales the content if its too large for the window
                if ((grid.Scale * grid.Width) >= gridMapPanel.Width)
                {
                    //Sets the scaling to fit automatically to the width
                    grid.Scale = gridMapPanel.Width / grid.Width;
                }

                // The height test uses the scale already reduced by the width test, so the smaller
                // of the two fits wins.
                if ((grid.Scale * grid.Height) >= gridMapPanel.Height)
                {
                    //Sets the scaling to fit automatically to the Height
                    grid.Scale = gridMapPanel.Height / grid.Height;
                }

            };

            // Same shrink-to-fit rule for the easting/northing grid.
            gridLandscapeEN.SizeChanged += (sender, args) =>
            {
                Grid grid = (Grid)sender;
                //Rescales the content if its too large for the window
                if ((grid.Scale * grid.Width) >= gridMapPanel.Width)
                {
                    //Sets the scaling to fit automatically to the width
                    grid.Scale = gridMapPanel.Width / grid.Width;
                }

                if ((grid.Scale * grid.Height) >= gridMapPanel.Height)
                {
                    //Sets the scaling to fit automatically to the Height
                    grid.Scale = gridMapPanel.Height / grid.Height;
                }

            };

            // Same shrink-to-fit rule for the latitude/longitude grid.
            gridLandscapeLL.SizeChanged += (sender, args) =>
            {
                Grid grid = (Grid)sender;
                //Rescales the content if its too large for the window
                if ((grid.Scale * grid.Width) >= gridMapPanel.Width)
                {
                    //Sets the scaling to fit automatically to the width
                    grid.Scale = gridMapPanel.Width / grid.Width;
                }

                if ((grid.Scale * grid.Height) >= gridMapPanel.Height)
                {
                    //Sets the scaling to fit automatically to the Height
                    grid.Scale = gridMapPanel.Height / grid.Height;
                }

            };

            // Same shrink-to-fit rule for the postcode grid.
            gridLandscapePcode.SizeChanged += (sender, args) =>
            {
                Grid grid = (Grid)sender;
                //Rescales the content if its too large for the window
                if ((grid.Scale * grid.Width) >= gridMapPanel.Width)
                {
                    //Sets the scaling to fit automatically to the width
                    grid.Scale = gridMapPanel.Width / grid.Width;
                }

                if ((grid.Scale * grid.Height) >= gridMapPanel.Height)
                {
                    //Sets the scaling to fit automatically to the Height
                    grid.Scale = gridMapPanel.Height / grid.Height;
                }

            };

            //When the content size changes for the first time load the settings
            Content.SizeChanged += (sender, args) =>
                    {
                        // firstload limits this to the first size change. On the very first
                        // launch, the saved firstRun value is still false, so data is copied and
                        // manualSelection runs. StartUp and listAllFolders run every time the page
                        // first sizes, and firstRun is then saved as true.
                        if (!firstload)
                        {
                            //Test to see if it is the first run of the program or not
                            if (!CrossSettings.Current.GetValueOrDefault("firstRun", false))
                            {
                                //copy all data to the data folder
                                App.SetupFiles.setupData();

                                // Manually Select Transformation
                                manualSelection();
                            }
                            StartUp();
                            listAllFolders();
                            firstload = true; //Prevents the user from doing this step again
                            CrossSettings.Current.AddOrUpdateValue("firstRun", true);
                        }

                    };

            CollapseFile.Clicked += (sender, args) =>
                    {
                        // The collapse buttons write the same settings keys as the menu header
                        // taps, so both ways of folding a section store the same state.
                        if ((string)buttonCollapseFile.Image == "DropDown.png")
                        {
                            buttonCollapseFile.Image = "DropUp.png";
                            CrossSettings.Current.AddOrUpdateValue("fileExpanded", "1");
                            fileExpander.IsVisible = true;
                        }

                        else if ((string)buttonCollapseFile.Image == "DropUp.png")
                        {
                            buttonCollapseFile.Image = "DropDown.png";
                            CrossSettings.Current.AddOrUpdateValue("fileExpanded", "0");
                            fileExpander.IsVisible = false;
                        }
                    };

            CollapseSettings.Clicked += (sender, args) =>
                    {
                        if ((string)buttonCollapseSettings.Image == "DropDown.png")
                        {
                            buttonCollapseSettings.Image = "DropUp.png";
                            CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "1");
                            settingsExpander.IsVisible = true;
                        }

                        else if ((string)buttonCollapseSettings.Image == "DropUp.png")
                        {
                            buttonCollapseSettings.Image = "DropDown.png";
                            CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "0");
                            settingsExpander.IsVisible = false;
                        }
                    };

            CollapseMap.Clicked += (sender, args) =>
                    {
                        if ((string)buttonCollapseMap.Image == "DropDown.png")
                        {
                            buttonCollapseMap.Image = "DropUp.png";
                            CrossSettings.Current.AddOrUpdateValue("mapExpanded", "1");
                            mapExpander.IsVisible = true;
                        }

                        else if ((string)buttonCollapseMap.Image == "DropUp.png")
                        {
                            buttonCollapseMap.Image = "DropDown.png";
                            CrossSettings.Current.AddOrUpdateValue("mapExpanded", "0");
                            mapExpander.IsVisible = false;
                        }
                    };

            CollapseCrossSection.Clicked += (sender, args) =>
                    {
                        if ((string)buttonCollapseCrossSection.Image == "DropDown.png")
                        {
                            buttonCollapseCrossSection.Image = "DropUp.png";
                            CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "1");
                            crossSectionExpander.IsVisible = true;
                        }

                        else if ((string)buttonCollapseCrossSection.Image == "DropUp.png")
                        {
                            buttonCollapseCrossSection.Image = "DropDown.png";
                            CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "0");
                            crossSectionExpander.IsVisible = false;
                        }
                    };

            // Raises canDraw every second for as long as the app runs, since returning true keeps
            // Device.StartTimer repeating.
            Device.StartTimer(
                              TimeSpan.FromSeconds(1), () =>
                                      {

                                          canDraw = true;
                                          return true; //Gets repeated 
                                      });
        }
    }
}
