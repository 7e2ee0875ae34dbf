/*
 * Pinch and pan gestures move and zoom the drawing canvas through a shared scale transform and
 * redraw it, but only while the workspace is unlocked. Separate gestures move and zoom a Grid
 * inside gridMapPanel, keeping its centre within bounds set by half the panel size. listAllFolders
 * and selectFolder fill the project picker from folders under the data path. setupLinesList builds
 * one row of toggle and colour buttons per listed KML line. setupAlignment loads the chosen NST or
 * NAF file, converts its sampled coordinates to latitude and longitude, draws them as a map
 * polyline, and then refreshes chainage and offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using alignments;
using Plugin.Geolocator;
using Plugin.Settings;
using static AlignmentViewer.workspace.dataTypes;
using System.IO;
using nrgFileRead;

namespace AlignmentViewer
{
	public partial class MainPage : ContentPage
	{
		
		/// <summary>
		/// The action sheet uses "No" as its cancel button and "Yes" as its other button. "Yes"
		/// opens the manual link in the device browser, "No" shows a reminder, and any other result
		/// does nothing.
		/// </summary>
		async void manualSelection()
		{
			string manual = await DisplayActionSheet("Would you like to view the manual?", "No", "Yes");  
			if(manual =="Yes")
			{
				Device.OpenUri(new System.Uri(String.Format("http://www.manuals.example/downloads/alignmentviewer.pdf")));
			}else if (manual=="No")
			{
				await DisplayAlert("Notice", "You can view the manual at any time from the menu", "Ok");
			}
		}

		/// <summary>
		/// Each Running update adds (e.Scale - 1) * startScale to currentScale. For example, with
		/// startScale 2 and e.Scale 1.1 it adds 0.2. currentScale is not reset at Started, so a new
		/// pinch continues from the last value. scaleX and scaleY get the same value, so the zoom
		/// stays uniform.
		/// </summary>
		void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			if(alignmentWorkspace.locked == false)
			{
				if (e.Status == GestureStatus.Started)
				{
					// Store the current scale factor applied to the wrapped user interface element,
					// and zero the components for the center point of the translate transform.
					startScale=scale.scaleX;
					// A top-left anchor makes the scale measure from the content's origin, while
					// the pivot is set to the full content width and height.
					Content.AnchorX = 0;
					Content.AnchorY = 0;
					
					scale.pivotX=Content.Width;
					scale.pivotY=Content.Height;
					
				}
				if (e.Status == GestureStatus.Running)
				{
					// Update the scale factor by multiplying by the gesture scale.
					// A value of one means that no scale change occurs.
					// A value of greater than one is a magnification.
					// A value of less than one is a shrink.
					currentScale += ((e.Scale - 1)*startScale);
					// The floor of 1 stops the user zooming out past the unscaled view.
					currentScale = Math.Max(1, currentScale);
					
					scale.scaleX = currentScale;
					scale.scaleY = currentScale;
					// The canvas is redrawn on every running update, so the zoom follows the
					// fingers live.
					redrawCanvas();
					
				}
				if (e.Status == GestureStatus.Completed)
				{
					redrawCanvas();
					
				}
			}
		}
		
		/// <summary>
		/// The translation is the committed offset x or y, plus the pan distance divided by the
		/// zoom, minus the start value. Dividing by the zoom keeps finger travel matched to canvas
		/// units at any zoom level.
		/// </summary>
		void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			if(alignmentWorkspace.locked==false)
			{
				switch (e.StatusType) 
				{
				case GestureStatus.Started:
					startX = e.TotalX;
					startY = e.TotalY;
					break;

				case GestureStatus.Running:
				
					// The limit is 0.9 × zoom × density × width in each direction. For example,
					// zoom 2, density 3 and width 400 give ±2160.
					double xx=(scale.scaleX*(App.density*Content.Width)*0.9);
					scale.transX = Math.Min( (scale.scaleX*(App.density*Content.Width)*0.9),Math.Max(-xx, (x + (e.TotalX/scale.scaleX)-startX)));
					double yy=(scale.scaleY*(App.density*Content.Height)*0.9);
					scale.transY = Math.Min( (scale.scaleY*(App.density*Content.Height)*0.9),Math.Max(-yy, (y+ (e.TotalY/scale.scaleY) -startY)));
					redrawCanvas();
					break;
				case GestureStatus.Completed:
		
					// Committing the final translation into x and y lets the next pan continue
					// from here instead of jumping back to the old offset.
					x=scale.transX;
					y=scale.transY;
					redrawCanvas();
					break;
				}
			}
		}

		/// <summary>
		/// The bound is half the panel width minus half the scaled grid width. For example, a panel
		/// of 1000 and a grid of 600 at scale 1 give ±200, which keeps the grid's edges inside the
		/// panel.
		/// </summary>
		void PanLandGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			var gesture = (Grid)sender;
			
			switch (e.StatusType)
			{
			case GestureStatus.Started:
				startLX = e.TotalX;
				startLY = e.TotalY;
				
				lX = gesture.TranslationX;
				lY = gesture.TranslationY;
				
				// A centred anchor makes scaling happen about the grid's middle, matching the
				// half-width bounds used for clamping.
				gesture.AnchorX = 0.5;
				gesture.AnchorY = 0.5;
				break;

			case GestureStatus.Running:
				double suggestedX=(gridMapPanel.Width/2)-(gesture.Width/2)*(gesture.Scale);
				double calculatedX=Math.Min( ((gridMapPanel.Width/2)-(gesture.Width/2)*(gesture.Scale)),Math.Max(-suggestedX, (lX + (e.TotalX/gesture.Scale)-startLX)));
				
				
				double suggestedY=(gridMapPanel.Height/2)-(gesture.Height/2)*(gesture.Scale);
				double calculatedY=Math.Min( ((gridMapPanel.Height/2)-(gesture.Height/2)*(gesture.Scale)),Math.Max(-suggestedY, (lY + (e.TotalY/gesture.Scale) -startLY)));
				
				// The position is rounded up and animated over 50 ms. lX/lY keep the translation
				// at the start of the pan, because TotalX/TotalY count from there.
				gesture.TranslateTo(Math.Ceiling(calculatedX),Math.Ceiling(calculatedY),50);
				break;

			}
		}

		/// <summary>
		/// LCurrentScale grows by (e.Scale - 1) * LStartScale and is floored at 0.5. It is then
		/// capped so that the grid's scaled width never exceeds the panel width.
		/// </summary>
		void PinchLandGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			var gesture = (Grid)sender;
			int counter = 0;
			switch (e.Status)
			{
			case GestureStatus.Started:
				// Store the current scale factor applied to the wrapped user interface element,
				// and zero the components for the center point of the translate transform.
				LStartScale = gesture.Scale;
				LCurrentScale=gesture.Scale;
				gesture.AnchorX = 0.5;
				gesture.AnchorY = 0.5;
				counter = 0;
				break;

			case GestureStatus.Running:

				if (counter==1)
				{
					counter = 0;
					break;
				}
				if ( (e.Scale) >= (0))
				{
					LCurrentScale = LCurrentScale + ((e.Scale - 1)* LStartScale);
					LCurrentScale = Math.Max(0.5, LCurrentScale);
					if ((gesture.Width * LCurrentScale)<= gridMapPanel.Width)
					{
						gesture.Scale = LCurrentScale;
					}else
					{
						// When the cap is hit, the scale is set to the exact fit. For example, a
						// grid of 400 in a panel of 1000 gets scale 2.5.
						LCurrentScale = (gridMapPanel.Width / gesture.Width);
						gesture.Scale = LCurrentScale;
					}
					// The bounds are recomputed for the new scale, because zooming changes how far
					// the grid may be translated.
					double suggestedX=(gridMapPanel.Width/2)-(gesture.Width/2)*(gesture.Scale);
					double suggestedY=(gridMapPanel.Height/2)-(gesture.Height/2)*(gesture.Scale);
					// The current translation is pulled back within ±suggested, so the grid stays
					// in view after a zoom change.
					if (gesture.TranslationX >= suggestedX)
					{
						gesture.TranslationX = suggestedX;
					}else if (gesture.TranslationX <= -suggestedX)
					{
						gesture.TranslationX = -suggestedX;
					}
					if (gesture.TranslationY >= suggestedY)
					{
						gesture.TranslationY = suggestedY;
					}else if (gesture.TranslationY <= -suggestedY)
					{
						gesture.TranslationY = -suggestedY;
					}
					counter =counter+1;
					
				}
				break;
			case GestureStatus.Completed:
				break;
			}
		}

		/// <summary>
		/// The folder list is stored in the workspace. The project label becomes "None Found" when
		/// the list is empty, and changes from "None Found" to "None Selected" once folders appear.
		/// Otherwise the label is left unchanged.
		/// </summary>
		void listAllFolders()
		{
			alignmentWorkspace.listDirectory = reader.listFolders(alignmentWorkspace.datapath);

			if (alignmentWorkspace.listDirectory.Count() == 0)
			{
				labelCurProject.Text = "None Found";
			}else
			{
				if (labelCurProject.Text == "None Found" && alignmentWorkspace.listDirectory.Count() > 0)
				{
					labelCurProject.Text = "None Selected";
				}
			}
			
			// Only the folder name, not the full path, is shown in the picker.
			pickerFolder.Items.Clear();
			foreach (string listing in alignmentWorkspace.listDirectory){
				pickerFolder.Items.Add(Path.GetFileName(listing));
			}
			// Adds the decimal place options 0 through 3.
			for (int v=0;v<4;v++)
			{
				pickerDecimalPlace.Items.Add(v.ToString());
			}


			pickerOffset.Items.Add("-/+");
			pickerOffset.Items.Add("Left/Right");
			
			pickerInternational.Items.Add("Chainage");
			pickerInternational.Items.Add("Station");
			pickerInternational.Items.Add("Meterage");
			
			pickerFontSize.Items.Add("Micro");
			pickerFontSize.Items.Add("Small");
			pickerFontSize.Items.Add("Medium");
			pickerFontSize.Items.Add("Large");
			
			pickerMapType.Items.Add("Street Map");
			pickerMapType.Items.Add("Satellite Map");
			pickerMapType.Items.Add("Hybrid Map");

			pickerFormat.Items.Add("10000");
			pickerFormat.Items.Add("10+000");
			
			pickerUnits.Items.Add("Metric");
			pickerUnits.Items.Add("Imperial");
			
			pickerCenter.Items.Add("Centre by Mid-point");
			pickerCenter.Items.Add("Centre by Offset");
		}

		/// <summary>
		/// When folders exist, the picker is rebuilt, and any entry named "Transformation" is
		/// dropped so it cannot be chosen as a project. When none exist, only the label changes and
		/// the picker keeps its old entries.
		/// </summary>
		void selectFolder()
		{
			alignmentWorkspace.listDirectory = reader.listFolders(alignmentWorkspace.datapath);
			if (alignmentWorkspace.listDirectory.Count>0)
			{
				pickerFolder.Items.Clear();
				for (int i=0;i<alignmentWorkspace.listDirectory.Count;i++){
					pickerFolder.Items.Add(Path.GetFileName(alignmentWorkspace.listDirectory[i]));
				}
				
				try{
					pickerFolder.Items.Remove("Transformation");}
				catch
				{

				}
				pickerFolder.Title = "Select a Project";
			}else{
				labelCurProject.Text="None Found";
			}
		}

		/// <summary>
		/// Both the row list and the grid's children are emptied first. Each row's ClassId records
		/// its index in gridLinesList at the time it was added, and the colour buttons pass that
		/// index on as curLineID.
		/// </summary>
		void setupLinesList(List<string> files)
		{
			listLineGrid.Clear();
			int i=0;
			// i stays 0, so each pass removes the current first child until none are left.
			while (i < gridLinesList.Children.Count())
			{
				gridLinesList.Children.RemoveAt(i);
			}

			Label lblGoogle;
			Button btnGoogleAlgn;
			Grid gEleGrid = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,ClassId= gridLinesList.Children.Count().ToString() };
			lblGoogle=new Label {Text = "Google Section", LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};
			// The colour is read from settings under "LineColor" plus the row's label, defaulting
			// to black when nothing is stored.
			btnGoogleAlgn=new Button{VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,Image=""
			,BackgroundColor=Color.FromHex( CrossSettings.Current.GetValueOrDefault<String>("LineColor"+ lblGoogle.Text , "#000000")), BorderColor=Color.Black, BorderWidth=1, BorderRadius = 1};
			gEleGrid.ColumnDefinitions.Clear();
			gEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) });
			gEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
			gEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
			gEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
			
			gEleGrid.RowDefinitions.Clear();
			gEleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
			// The Google row has only a label and a colour button in column 3. As the first row,
			// its ClassId is "0".
			gEleGrid.Children.Add(lblGoogle, 0, 0);
			btnGoogleAlgn.Clicked += (object sender, EventArgs args) =>
			{
				curLineID = Convert.ToInt16(gEleGrid.ClassId);
				setupColorPicker(btnGoogleAlgn.BackgroundColor);
				colorFrame2.BackgroundColor=btnGoogleAlgn.BackgroundColor;
				gridSimpleColorPicker.IsVisible=true;
				gridLinesList.IsVisible=false;
			};
			gEleGrid.Children.Add(btnGoogleAlgn, 3, 0);
			listLineGrid.Add(gEleGrid);
			
			gridLinesList.Children.Add(gEleGrid);
			// A row is added only for KML files whose full path matches one of the two Sample
			// Project files, so every other file is skipped.
			for (int i2 = 0; i2 < files.Count(); i2++)
			{
				
				if (files[i2].ToString().ToUpper().EndsWith(".KML"))
				{
					
					if ((files[i2].ToString()==alignmentWorkspace.datapath+"Sample Project/OGL.kml") ||  (files[i2].ToString()==alignmentWorkspace.datapath+"Sample Project/Proposed.kml"))
					{
						
						Grid gnewEleGrid = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,ClassId= gridLinesList.Children.Count().ToString() };
						// Only the exact ".KML" and ".kml" endings are stripped, so a mixed-case
						// extension such as ".Kml" stays in the name.
						Label lblnew=new Label {Text = Path.GetFileName(files[i2]).Replace(".KML","").Replace(".kml",""), LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};
						Button btnnew=new Button{VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,Image=""
						,BackgroundColor=Color.Transparent, BorderColor=Color.Black, BorderWidth=1, BorderRadius = 1,
						};
						Button btnWireless=new Button{VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,Image=""
						,BackgroundColor=Color.Transparent, BorderColor=Color.Black, BorderWidth=1, BorderRadius = 1, 
						};
						Button clrWireless=new Button{VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center,Image=""
						,BackgroundColor=  Color.FromHex( CrossSettings.Current.GetValueOrDefault<String>("LineColor"+ lblnew.Text , "#000000")), BorderColor=Color.Black, BorderWidth=1, BorderRadius = 1, 
						};
						gnewEleGrid.ColumnDefinitions.Clear();
						gnewEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) });
						gnewEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
						gnewEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
						gnewEleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
						
						gnewEleGrid.RowDefinitions.Clear();
						gnewEleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
						gnewEleGrid.Children.Add(lblnew, 0, 0);
						// Add event handler
						btnnew.Clicked += (object sender, EventArgs args) =>
						{
							// The button's image doubles as its checked state, where empty means
							// unchecked. Checking removes the name from linesToRemove. Unchecking
							// adds the name only if the line is already in dictionaryLoadedLines.
							if (btnnew.Image==""){
								btnnew.Image="checkMarkSmall.png";
								if ( linesToRemove.Contains(lblnew.Text))
								{
									linesToRemove.Remove(lblnew.Text);
									
								}
							}else if (btnnew.Image=="checkMarkSmall.png"){
								btnnew.Image="";
								if( dictionaryLoadedLines.ContainsKey(lblnew.Text)==true)
								{
									linesToRemove.Add(lblnew.Text);
								}
							}	
						};
						btnWireless.Clicked += (object sender, EventArgs args) =>
						{
							// Works the same way as the first toggle, but for cross sections,
							// using crossSectionToRemove and dictionaryIntersectPoints.
							if (btnWireless.Image==""){
								btnWireless.Image="checkMarkSmall.png";
								if ( crossSectionToRemove.Contains(lblnew.Text))
								{
									crossSectionToRemove.Remove(lblnew.Text);
									
								}
							}else if (btnWireless.Image=="checkMarkSmall.png"){
								btnWireless.Image="";
								if( dictionaryIntersectPoints.ContainsKey(lblnew.Text)==true)
								{
									crossSectionToRemove.Add(lblnew.Text);
								}
							}
						};
						clrWireless.Clicked += (object sender, EventArgs args) =>
						{
							// Records which row is being recoloured, then swaps the lines list for
							// the colour picker, seeded with the row's current colour.
							curLineID = Convert.ToInt16(gnewEleGrid.ClassId);
							setupColorPicker(clrWireless.BackgroundColor);
							colorFrame2.BackgroundColor=clrWireless.BackgroundColor;
							gridSimpleColorPicker.IsVisible=true;
							gridLinesList.IsVisible=false;
						};
						// Columns 1 to 3 hold the line toggle, the cross-section toggle and the
						// colour button.
						gnewEleGrid.Children.Add(btnnew, 1, 0);
						gnewEleGrid.Children.Add(btnWireless, 2, 0);
						gnewEleGrid.Children.Add(clrWireless, 3, 0);
						listLineGrid.Add(gnewEleGrid);
						gridLinesList.Children.Add(gnewEleGrid);
					}
				}
			}
		}
		
		/// <summary>
		/// alignmentExists lets the stored currentAlignment be reused, but only if that file still
		/// appears among the folder's NST or NAF files.
		/// </summary>
		void setupAlignment (List<string> files, bool alignmentExists)
		{
			gridAlignmentSelection.IsVisible=true;
			pickerNst.Items.Clear ();

			foreach (String file in files)
			{
				// The extension check ignores case, but the picker shows file names only, and
				// later paths are built from the folder and the name.
				if (file.ToUpper().EndsWith(".NST") || file.ToUpper().EndsWith(".NAF"))
				{
					pickerNst.Items.Add(Path.GetFileName (file));
				}
			}

			if (pickerNst.Items.Count <= 0) {
				//Clear the lines
				int counter = 0;
				// counter advances only when nothing is removed, because a removal shifts the next
				// polyline into the same index.
				while (counter <mapObject.Polylines.Count())
				{
					if (mapObject.Polylines[counter].Tag?.ToString()=="Alignment"){
						mapObject.Polylines.Remove(mapObject.Polylines[counter]);
					}else{
						counter=counter+1;
					}
				}

				//Clear up alignment chainage with no NST
				alignmentWorkspace.Alignments = new alignment();
				CrossSettings.Current.AddOrUpdateValue ("currentAlignment", "None Found");
				alignmentWorkspace.currentAlignment = null;
				updateChainageAndOffset ();
				labelCurAlignment.Text = "None Found";
			} else {
				alignmentWorkspace.Alignments = new alignment();
				if (pickerNst.Items.Count > 0)
				{
					if (alignmentExists == true && pickerNst.Items.Contains(alignmentWorkspace.currentAlignment))
					{
						labelCurAlignment.Text = alignmentWorkspace.currentAlignment;
						if (alignmentWorkspace.currentAlignment.ToUpper().EndsWith(".NST")){
							alignmentWorkspace.Alignments.loadNST(alignmentWorkspace.datapath+alignmentWorkspace.currentFolder+"/"+alignmentWorkspace.currentAlignment);
						}else if (alignmentWorkspace.currentAlignment.ToUpper().EndsWith(".NAF"))
						{
							alignmentWorkspace.Alignments.loadFile(alignmentWorkspace.datapath+alignmentWorkspace.currentFolder+"/"+alignmentWorkspace.currentAlignment);
						}
						
					}else{
						// Falls back to the first listed file and saves it as the current
						// alignment.
						alignmentWorkspace.currentAlignment=pickerNst.Items[0];
						CrossSettings.Current.AddOrUpdateValue("currentAlignment",alignmentWorkspace.currentAlignment);
						labelCurAlignment.Text=pickerNst.Items[0];
						if (alignmentWorkspace.currentAlignment.ToUpper().EndsWith(".NAF"))
						{
							alignmentWorkspace.Alignments.loadFile(alignmentWorkspace.datapath+alignmentWorkspace.currentFolder+"/"+pickerNst.Items[0]);
						}else{
							alignmentWorkspace.Alignments.loadNST(alignmentWorkspace.datapath+alignmentWorkspace.currentFolder+"/"+pickerNst.Items[0]);
						}
					}

					// The horizontal extents of the loaded alignment become the workspace bounds.
					alignmentWorkspace.workspaceBounds = alignmentWorkspace.Alignments.CalcHzExtents();

					//Get maximum chainage
					Double maxChainage = alignmentWorkspace.Alignments.horizontal.elements.OrderBy (x => x.Chainage).Last().Chainage;
					Double minChainage = alignmentWorkspace.Alignments.horizontal.elements.OrderBy (x => x.Chainage).First().Chainage;

					//Calculate Number of points required based on the chainage difference
					int calcPoints = (int)((maxChainage - minChainage) / 500);
					if (calcPoints < 1)
					{
						calcPoints = 1;
					}
					//Create coordinate array
					alignmentWorkspace.Alignments.calcDrawCoords (alignmentWorkspace.Alignments.coords, calcPoints);

					//Parse coordinates to lat/long

					
					Polyline GMline = null;
					GMline = new Polyline ();

					// Each coordinate's X and Y go through the workspace transformation. The
					// pair's Key is used as latitude and its Value as longitude.
					foreach (nrgVector3 coord in alignmentWorkspace.Alignments.coords) {
						//Parse to lat/lon
						KeyValuePair<double,double> results= alignmentWorkspace.helper.LatLongAltFromENL (coord.X, coord.Y, 0,0,0,0, alignmentWorkspace.transformation);
						GMline.Positions.Add(new Position (results.Key,results.Value));
					}

					// All polylines are cleared, not only those tagged "Alignment", before the new
					// line is added.
					mapObject.Polylines.Clear ();
					//Add to the map
					GMline.IsClickable = true;
					GMline.StrokeColor = Color.Blue;
					GMline.StrokeWidth = 5;
					GMline.Tag = "Alignment";
					mapObject.Polylines.Add (GMline);

					// Chainage and offset are refreshed only after the new alignment is loaded and
					// drawn.
					updateChainageAndOffset ();
				}
			}
		}
	}
}
