/*
 * Moves MainPage's shared grids between a landscape layout and a portrait layout. In landscape, a
 * side menu sits in gridMain's left column and the panels sit in its right column. In portrait,
 * the top menu sits in fullGrid row 0 and the panels sit in row 1. Each switch reads which data
 * panel the other layout was showing before it hides anything, so the chainage, EN, lat/long or
 * pcode choice carries across. It also formats numbers to the workspace's decimal setting, opens
 * and closes the cross-section view under the map while saving the camera to settings, and splits
 * nrgVector2 lists for merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;


using System.Xml.Serialization;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using static Plugin.Settings.CrossSettings;
using static AlignmentViewer.workspace.dataTypes;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace AlignmentViewer
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Rebuilds the page for landscape; the selected portrait data panel, file content and
		/// cross-section state are carried over.
		/// </summary>
		private void setLandscape() {

			hideEntries();

			//move map to centre initial camera on gps position
			mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom (new Position(mapObject.CameraPosition.Target.Latitude, mapObject.CameraPosition.Target.Longitude), mapObject.CameraPosition.Zoom);

			// Holds which portrait panel was showing: 1 chainage, 2 EN, 3 lat/long, 4 pcode, and 0
			// when none was visible.
			int display = 0;

			if (gridChainagePanel.IsVisible) {
				display = 1;
			} else if (gridENPanel.IsVisible) {
				display = 2;
			} else if (gridLatLongPanel.IsVisible) {
				display = 3;
			} else if (gridPcodePanel.IsVisible) {
				display = 4;
			}

			// Closes the pin edit and pin button panels and resets the drop-down icon, so
			// landscape always starts with them collapsed.
			gridEditPinPanel.IsVisible = false;
			gridPinButtonPanel.IsVisible = false;
			buttonPinDropDown.Image = "DropDownSmall.png";

			//Remove original top menu
			this.fullGrid.Children.Remove (gridMenu);
			// fullGrid becomes a zero-height row 0, where the top menu used to be, and a star row
			// 1 that takes all the height, in a single column fixed to the grid's current width.
			this.fullGrid.RowDefinitions.Clear ();

			this.fullGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0, GridUnitType.Absolute)});
			this.fullGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star)});
			this.fullGrid.ColumnDefinitions.Clear ();
			this.fullGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (this.fullGrid.Width, GridUnitType.Absolute) });


			// The pickers leave fullGrid here and are added to gridMain's content cell further
			// down.
			this.fullGrid.Children.Remove (gridLinesSelector);
			this.fullGrid.Children.Remove (gridSimpleColorPicker);
			this.fullGrid.Children.Remove (gridColorPicker);

			//move gridFileContent into gridMain
			this.gridMain.Children.Add (gridFileContent, 1, 0);

			//sort colorPicker columns
			this.gridColorPicker.ColumnDefinitions.Clear ();
			// In landscape the picker grids use 0.2/0.6/0.2 star columns, so the middle column
			// gets 60% of the width; portrait uses 0.1/0.8/0.1 instead.
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.6, GridUnitType.Star) });
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });

			this.gridSimpleColorPicker.ColumnDefinitions.Clear ();
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.6, GridUnitType.Star) });
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });

			this.gridLinesSelector.ColumnDefinitions.Clear ();
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.6, GridUnitType.Star) });
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.2, GridUnitType.Star) });

			// Only row 0 of gridMain has height; rows 1 and 2 are fixed at zero, so anything
			// placed in them takes no space until portrait makes them Auto again.
			this.gridMain.RowDefinitions.Clear ();
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0, GridUnitType.Absolute) });
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0, GridUnitType.Absolute) });

			// The menu column is 0.15 star against 1 star for the content, so the menu gets
			// 0.15/1.15, about 13% of the width.
			this.gridMain.ColumnDefinitions.Clear ();
			this.gridMain.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.15, GridUnitType.Star) });
			this.gridMain.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			// All four landscape selector buttons are dimmed first; the switch below brings only
			// the active panel's button back to full opacity.
			buttonLandscapeChOff.Opacity = 0.5;
			buttonLandscapeEN.Opacity = 0.5;
			buttonLandscapeLL.Opacity = 0.5;
			buttonLandscapePcode.Opacity = 0.5;

			//move grid menu into left column
			this.gridMain.Children.Add (gridLandscapeMenu, 0, 0);
			this.gridLandscapeMenu.IsVisible = true;
			gridMapPanel.IsVisible = true;

			// With the file content closed, the selectors, labels and settings icon are shown and
			// the chosen landscape panel is placed in the content cell.
			if (!gridFileContent.IsVisible) {
				this.gridFileContent.IsVisible = false;

				this.gridLandscapeChainage.IsVisible = false;
				this.gridLandscapeEN.IsVisible = false;
				this.gridLandscapeLL.IsVisible = false;
				this.gridLandscapePcode.IsVisible = false;

				this.buttonLandscapeChOff.IsVisible = true;
				this.buttonLandscapeEN.IsVisible = true;
				this.buttonLandscapeLL.IsVisible = true;
				this.buttonLandscapePcode.IsVisible = true;

				this.labelTextData.IsVisible = true;
				this.labelLandAcc.IsVisible = true;
			
				this.buttonLandscapeFile.Image = "SettingsIcon.png";


				// Cases 0 and 1 both open the chainage panel, so when no portrait panel was
				// showing, landscape falls back to chainage.
				switch (display) {
					case 0:
						this.gridLandscapeChainage.IsVisible = true;
						this.buttonLandscapeChOff.Opacity = 1;
						this.gridMain.Children.Add (gridLandscapeChainage, 1, 0);
						break;
					case 1:
						this.gridLandscapeChainage.IsVisible = true;
						this.buttonLandscapeChOff.Opacity = 1;
						this.gridMain.Children.Add (gridLandscapeChainage, 1, 0);
						break;
					case 2:
						this.gridLandscapeEN.IsVisible = true;
						this.buttonLandscapeEN.Opacity = 1;
						this.gridMain.Children.Add (gridLandscapeEN, 1, 0);
						break;
					case 3:
						this.gridLandscapeLL.IsVisible = true;
						this.buttonLandscapeLL.Opacity = 1;
						this.gridMain.Children.Add (gridLandscapeLL, 1, 0);
						break;
					case 4:
						this.gridLandscapePcode.IsVisible = true;
						this.buttonLandscapePcode.Opacity = 1;
						this.gridMain.Children.Add (gridLandscapePcode, 1, 0);
						break;
					default:
						break;
				}
			}


			// The first branch never makes the file content visible, so at most one of the two
			// branches runs; here the selectors and panels are hidden and the file button shows
			// the back icon.
			if (gridFileContent.IsVisible) {
				this.buttonLandscapeChOff.IsVisible = false;
				this.buttonLandscapeEN.IsVisible = false;
				this.buttonLandscapeLL.IsVisible = false;
				this.buttonLandscapePcode.IsVisible = false;

				this.gridLandscapeChainage.IsVisible = false;
				this.gridLandscapeEN.IsVisible = false;
				this.gridLandscapeLL.IsVisible = false;
				this.gridLandscapePcode.IsVisible = false;

				this.gridFileContent.IsVisible = true;

				this.buttonLandscapeFile.Image = "Back.png";

				this.buttonFile.IsVisible = true;
				this.labelTextData.IsVisible = false;
				this.labelLandAcc.IsVisible = false;
			}

			// The pickers are added after the data panel, in the same cell, so the grid draws them
			// above it.
			this.gridMain.Children.Add (gridLinesSelector, 1, 0);
			this.gridMain.Children.Add (gridSimpleColorPicker, 1, 0);
			this.gridMain.Children.Add (gridColorPicker, 1, 0);

			// A failure while setting the width is reported in an alert rather than stopping the
			// layout switch.
			try {
				this.gridMain.MinimumWidthRequest = this.fullGrid.Width;
			} catch {
				DisplayAlert ("Error", "failed to set width", "Ok");
			}

			// The landscape pcode label copies the portrait label's text so both show the same
			// value.
			this.labelLandPcode.Text = this.labelPcode.Text;

			this.gridMain.IsVisible = true;

			// The canvas is redrawn only while the cross-section is open, because its size changes
			// with the new layout; an error shows an alert.
			if (this.gridCrossection.IsVisible) {
				try {
					this.redrawCanvas ();
				} catch {
					DisplayAlert ("Error", "Failed to redraw Canvas (landscape)", "Ok");
				}
			}

		}
		/// <summary>
		/// Rebuilds the page for portrait, mirroring setLandscape, and maps the landscape panel
		/// choice back onto the portrait panels.
		/// </summary>
		private void setPortrait() {

			hideEntries ();
			// Uses the same codes as setLandscape, but reads them from the landscape panels.
			int display = 0;

			if (gridLandscapeChainage.IsVisible) {
				display = 1;
			} else if (gridLandscapeEN.IsVisible) {
				display = 2;
			} else if (gridLandscapeLL.IsVisible) {
				display = 3;
			} else if (gridLandscapePcode.IsVisible) {
				display = 4;
			}

			//move map to centre initial camera on gps position
			this.mapObject.MoveToRegion(MapSpan.FromCenterAndRadius (new Position(this.mapObject.CameraPosition.Target.Latitude, this.mapObject.CameraPosition.Target.Longitude), Distance.FromMeters (200)), true);

			// The menu row gets 0.1 star against 1 star for the content, about 9% of the height.
			this.fullGrid.RowDefinitions.Clear ();
			this.fullGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0.1, GridUnitType.Star) });
			this.fullGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			this.fullGrid.ColumnDefinitions.Clear ();
			this.fullGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (this.fullGrid.Width, GridUnitType.Absolute) });

			//move grid menu back to original rows
			this.gridMain.Children.Remove (gridLandscapeMenu);
			this.gridMain.Children.Remove (gridFileContent);
			this.fullGrid.Children.Add (gridFileContent, 0, 1);

			// Rows 1 and 2 become Auto again, so their children size to their content instead of
			// being held at zero.
			this.gridMain.RowDefinitions.Clear ();
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
			this.gridMain.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

			// The left menu column collapses to zero width, which leaves the whole width to column
			// 1.
			this.gridMain.ColumnDefinitions.Clear ();
			this.gridMain.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0, GridUnitType.Absolute) });
			this.gridMain.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			this.gridMain.Children.Remove (gridLinesSelector);
			this.gridMain.Children.Remove (gridColorPicker);
			this.gridMain.Children.Remove (gridSimpleColorPicker);

			//move menu back to top
			this.fullGrid.Children.Add(gridMenu, 0, 0);

			// The landscape-only panels are taken out of gridMain; portrait shows its own panels
			// instead.
			this.gridMain.Children.Remove (gridLandscapeChainage);
			this.gridMain.Children.Remove (gridLandscapeEN);
			this.gridMain.Children.Remove (gridLandscapeLL);
			this.gridMain.Children.Remove (gridLandscapePcode);

			// The picker grids are restored to 0.1/0.8/0.1 proportions and stacked in fullGrid row
			// 1, the same cell as the file content.
			this.gridColorPicker.ColumnDefinitions.Clear ();
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.8, GridUnitType.Star) });
			this.gridColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });

			this.gridSimpleColorPicker.ColumnDefinitions.Clear ();
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.8, GridUnitType.Star) });
			this.gridSimpleColorPicker.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });

			this.gridLinesSelector.ColumnDefinitions.Clear ();
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.8, GridUnitType.Star) });
			this.gridLinesSelector.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.1, GridUnitType.Star) });
			this.fullGrid.Children.Add (gridLinesSelector, 0, 1);
			this.fullGrid.Children.Add (gridSimpleColorPicker, 0, 1);
			this.fullGrid.Children.Add (gridColorPicker, 0, 1);
			this.fullGrid.Children.Add (gridFileContent, 0, 1);

			// While the file content is open, the file button shows the back icon and the map
			// buttons and text label are hidden; otherwise they are restored.
			if (this.gridFileContent.IsVisible) {
				this.gridFileContent.IsVisible = true;
				this.buttonFile.Image = "Back.png";
				this.buttonNRGIcon.IsVisible = false;
				this.buttonPinDropDown.IsVisible = false;
				this.labelTextData.IsVisible = false;
			} else {
				this.buttonPinDropDown.IsVisible = true;
				this.buttonNRGIcon.IsVisible = true;

				this.buttonFile.Image = "SettingsIcon.png";

				this.labelTextData.IsVisible = true;
			}


			// All portrait panels are hidden and their buttons dimmed, then the switch re-shows
			// exactly one.
			this.gridChainagePanel.IsVisible = false;
			this.gridENPanel.IsVisible = false;
			this.gridLatLongPanel.IsVisible = false;
			this.gridPcodePanel.IsVisible = false;

			this.buttonChOff.Opacity = 0.5;
			this.buttonEN.Opacity = 0.5;
			this.buttonLatLong.Opacity = 0.5;
			this.buttonPcode.Opacity = 0.5;


			// As in landscape, codes 0 and 1 both select chainage.
			switch (display) {
				case 0:
					this.gridChainagePanel.IsVisible = true;
					this.buttonChOff.Opacity = 1;
					break;
				case 1:
					this.gridChainagePanel.IsVisible = true;
					this.buttonChOff.Opacity = 1;
					break;
				case 2:
					this.gridENPanel.IsVisible = true;
					this.buttonEN.Opacity = 1;

					break;
				case 3:
					this.gridLatLongPanel.IsVisible = true;
					this.buttonLatLong.Opacity = 1;
					break;
				case 4:
					this.gridPcodePanel.IsVisible = true;
					this.buttonPcode.Opacity = 1;
					break;
				default:
					break;
			}

			if (this.gridCrossection.IsVisible) {
				try {
					this.redrawCanvas ();
				} catch {
					DisplayAlert ("Error", "Failed to Redraw Canvas", "Ok");
				}
			}

		}

		/// <summary>
		/// Formats value with 0 to 3 decimal places according to alignmentWorkspace.decimalDisplay,
		/// using the current culture; for example, 12.3456 with setting 2 gives "12.35". Any other
		/// setting returns null.
		/// </summary>
		private string getDecimalDisplay(double value) {
			try {
				switch (alignmentWorkspace.decimalDisplay) {
				case 0:
					return (value.ToString ("0"));
				case 1:
					return (value.ToString ("0.0"));
				case 2:
					return (value.ToString ("0.00"));
				case 3:
					return (value.ToString ("0.000"));
				default:
					return (null);
				}
			}catch {
				// After the alert the method falls through and returns null, so callers receive
				// null in both the error case and the unknown-setting case.
				DisplayAlert ("Error", "error code: 2", "OK");
			}

			return (null);
		}


		/// <summary>
		/// Opens the cross-section under the map: saves the camera target and visible radius to
		/// settings, records it as devicePosition, splits the map panel evenly, then draws.
		/// </summary>
		private void createCrossSection() {

			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curLat", this.mapObject.CameraPosition.Target.Latitude);
			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curLng", this.mapObject.CameraPosition.Target.Longitude);
			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curRadius", this.mapObject.VisibleRegion.Radius.Meters);

			alignmentWorkspace.devicePosition = new Position (this.mapObject.CameraPosition.Target.Latitude, this.mapObject.CameraPosition.Target.Longitude);
			// Sets the initial camera to the saved position at the current zoom, so a rebuilt map
			// reopens on the same view.
			mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom (alignmentWorkspace.devicePosition, mapObject.CameraPosition.Zoom);

			this.gridCrossection.IsVisible = true;

			// The map and the cross-section each get 0.5 star, half the panel's height.
			this.gridMapPanel.RowDefinitions [0].Height = new GridLength (0.5, GridUnitType.Star);
			this.gridMapPanel.RowDefinitions [1].Height = new GridLength (0.5, GridUnitType.Star);

			// Turns the scales on or off to match the workspace flag before drawing.
			if (alignmentWorkspace.scale) {
				enableScale ();
			} else {
				disableScale ();
			}

			this.gridCrossection.IsVisible = true;

			// Errors from createIntersection or the first redraw are silenced. When toUpdate is
			// false and nothing throws, the canvas is drawn twice; otherwise it is drawn once by
			// the call after the try.
			try {
				createIntersection ();
				if (!toUpdate) {
					redrawCanvas ();
				}
			} catch {
			}
			redrawCanvas ();
		}

		/// <summary>
		/// Closes the cross-section: saves the camera the same way as createCrossSection, gives the
		/// map the full height and hides and disables the canvas and both scale canvases.
		/// </summary>
		private void removeCrossSection() {

			
			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curLat", this.mapObject.CameraPosition.Target.Latitude);
			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curLng", this.mapObject.CameraPosition.Target.Longitude);
			Plugin.Settings.CrossSettings.Current.AddOrUpdateValue ("curRadius", this.mapObject.VisibleRegion.Radius.Meters);

			alignmentWorkspace.devicePosition = new Position (this.mapObject.CameraPosition.Target.Latitude, this.mapObject.CameraPosition.Target.Longitude);
			mapObject.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom (alignmentWorkspace.devicePosition, mapObject.CameraPosition.Zoom);

			// Row 1 drops to 0 star, so the map row, at 1 star, takes all the height.
			this.gridMapPanel.RowDefinitions [0].Height = new GridLength (1, GridUnitType.Star);
			this.gridMapPanel.RowDefinitions [1].Height = new GridLength (0, GridUnitType.Star);

			this.gridCrossection.IsVisible = false;
			this.canvasView.IsVisible = false;

			this.xScaleCanvasView.IsVisible = false;
			this.xScaleCanvasView.IsEnabled = false;
			this.yScaleCanvasView.IsVisible = false;
			this.yScaleCanvasView.IsEnabled = false;
			this.canvasView.IsEnabled = false;


		}
		//Merge sort
		public List<nrgVector2> mergeSort (List<nrgVector2> list) {
			// A list of zero or one items is returned as the same instance, which also ends the
			// recursion.
			if (list.Count <= 1) {
				return (list);
			}
			List<nrgVector2> left = new List<nrgVector2>();
			List<nrgVector2> right = new List<nrgVector2>();

			// The first Count/2 items go left and the rest go right; with 5 items, indices 0 and 1
			// go left and 2 to 4 go right.
			for (int i = 0; i < list.Count(); i++) {
				if (i < list.Count / 2) {
					left.Add (list [i]);
				} else {
					right.Add (list [i]);
				}
			}
			// Each half is split again recursively, and merge then combines the two results.
			left = mergeSort (left);
			right = mergeSort (right);

			return (merge (left, right));
		}
	}
}
