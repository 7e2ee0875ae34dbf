/*
 * Backs the map page with helpers that fill a selected pin's Address in one of three coordinate
 * formats, save an alignment to a .nst file in the current folder, rebuild the pin list from a
 * comma-separated text file, unfocus every picker and offer a demo upgrade. Projected coordinates
 * are converted to and from latitude and longitude through alignmentWorkspace.helper using
 * alignmentWorkspace.transformation. The pin code shares mapObject, and loading pins also resets
 * and recounts currentPinId.
 */
using Plugin.Geolocator;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        private void changePinAddres(string format)
        {
            // The format name must match a case exactly; any other value leaves the Address
            // unchanged.
            switch (format)
            {
                case "Chainage":
                    // The selected pin's latitude and longitude become easting (Key) and northing
                    // (Value), with zero passed for the remaining conversion arguments.
                    KeyValuePair<double, double> en = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.SelectedPin.Position.Latitude, mapObject.SelectedPin.Position.Longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);
                    workspace.dataTypes.nrgAlignmentVector5 alignmentChainageAndOffset = new workspace.dataTypes.nrgAlignmentVector5();
                    // The chainage lookup runs first, so it is attempted even when no alignment is
                    // selected; its result is used only if it succeeds and currentAlignment is
                    // neither null nor "None Found".
                    if (alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(new workspace.dataTypes.nrgVector2 { X = en.Key, Y = en.Value }, ref alignmentChainageAndOffset) && alignmentWorkspace.currentAlignment != null && alignmentWorkspace.currentAlignment != "None Found")
                    {
                        mapObject.SelectedPin.Address = getDecimalDisplay(alignmentChainageAndOffset.chainage) + "," + getDecimalDisplay(alignmentChainageAndOffset.offset);
                    }
                    else
                    {
                        mapObject.SelectedPin.Address = "????,????";
                    }
                    break;
                case "Easting Northing":
                    KeyValuePair<double, double> ens = alignmentWorkspace.helper.ENLFromLatLongAlt(mapObject.SelectedPin.Position.Latitude, mapObject.SelectedPin.Position.Longitude, 0, 0, 0, 0, alignmentWorkspace.transformation);
                    mapObject.SelectedPin.Address = getDecimalDisplay(ens.Key) + "," + getDecimalDisplay(ens.Value);
                    break;
                case "Latitude Longitude":
                    // Latitude and longitude are written with six decimal places rather than the
                    // user's decimal setting.
                    mapObject.SelectedPin.Address = mapObject.SelectedPin.Position.Latitude.ToString("0.000000") + "," + mapObject.SelectedPin.Position.Longitude.ToString("0.000000");
                    break;
            }
            Pin pin = mapObject.SelectedPin;
            pin.IsVisible = false;
            pin.IsVisible = true;
            mapObject.SelectedPin = pin;
        }

        /// <summary>
        /// Being async void, callers cannot await this method or catch its exceptions.
        /// </summary>
        public async void finalizeAlignment(alignments.alignment alignment)
        {
            List<String> nstFiles = nrgFileRead.reader.listFiles(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/");
            bool exists = false;
            foreach (var aFile in nstFiles)
            {
                // The match ignores case, so an existing "road.nst" counts as a clash for
                // stringName "Road".
                if (Path.GetFileName(aFile).ToString().ToUpper() == (alignment.stringName + ".NST").ToUpper())
                {
                    exists = true;
                }
            }
            if (exists)
            {
                string action = await DisplayActionSheet("a file named " + alignment.stringFile + " already exists would you like to overwrite?", "Cancel", "Overwrite");
                if (action == "Overwrite")
                {
                    // The existing file is deleted before saving; choosing Cancel leaves the old
                    // file and saves nothing.
                    nrgFileRead.reader.deleteFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignment.stringName + ".nst");
                    alignment.saveNST(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignment.stringName + ".nst");
                }
            }
            else
            {
                alignment.saveNST(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignment.stringName + ".nst");
            }
            // This runs whatever the user chose, so on Android the path is scanned even when the
            // save was cancelled.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    App.ScanFiles.scanFile(alignmentWorkspace.datapath + alignmentWorkspace.currentFolder + "/" + alignment.stringName + ".nst");
                    break;
                default:
                    break;
            }
        }

        void loadAsciiPins(string filename)
        {
            // Each line needs at least five comma-separated fields: name, easting, northing, tag
            // and description; shorter lines make the indexing below throw.
            List<String> input = nrgFileRead.reader.loadAsciiToStringList(filename, false);
            // Existing pins are dropped, so afterwards currentPinId equals the number of lines
            // loaded.
            mapObject.Pins.Clear();
            currentPinId = 0;
            foreach (var item in input)
            {
                string[] items = item.Split(',');
                // Easting and northing are parsed with the invariant culture, so the file must use
                // '.' as its decimal separator on every device locale.
                KeyValuePair<double, double> latLon = alignmentWorkspace.helper.LatLongAltFromENL(Convert.ToDouble(items[1], CultureInfo.InvariantCulture), Convert.ToDouble(items[2], CultureInfo.InvariantCulture), 0, 0, 0, 0, alignmentWorkspace.transformation);
                // For the line "P1,1000.5,2000.25,T,desc", the label is "P1,desc" and the Tag is
                // "T".
                Pin pin = new Pin
                {
                    Label = items[0] + "," + items[4],
                    Address = "",
                    Position = new Position(latLon.Key, latLon.Value),
                    Tag = items[3]
                };
                mapObject.Pins.Add(pin);
                currentPinId++;
            }
        }
        void hidePickers()
        {
            // All thirteen pickers are unfocused, which closes whichever one is open.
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
        }
        async void upgradePrompt()
        {
            string action = await DisplayActionSheet("This feature is not available in the demo, would you like to upgrade?", "No", "Upgrade");
            // The action sheet returns the text of the tapped button, so "No" and the default case
            // both do nothing.
            switch (action)
            {
                case "Upgrade":
                    switch (Device.RuntimePlatform)
                    {
                        // Only Android opens a store page; choosing Upgrade on iOS or another
                        // platform has no effect.
                        case Device.iOS:
                            break;
                        case Device.Android:
                            Device.OpenUri(new Uri(string.Format("https://play.google.com/store/apps/details?id=com.example.alignmentViewer")));
                            break;
                        default:
                            break;
                    }
                    break;
                case "No":
                    break;
                default:
                    break;
            }
        }
    }
}
