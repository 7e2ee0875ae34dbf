/*
 * Builds and draws a road cross-section: createIntersection turns the map position, or a typed
 * chainage and offset, into a section line square to the horizontal alignment, cuts the selected
 * linework with it and passes the resulting (offset, height) point lists to setIntersectPoints.
 * The page fields isData, curOffset, scale and crossSection are shared with the paint handlers,
 * which read them when redrawCanvas invalidates the cross-section canvas and its horizontal ruler.
 * The ruler draws only while xrepaint is set and clears it after each pass. Two UI handlers apply
 * a picked line colour and collapse or expand settings panels, saving the expanded state.
 */
using Plugin.Geolocator;
using Plugin.Settings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using static AlignmentViewer.workspace.dataTypes;
using Line = AlignmentViewer.workspace.dataTypes.Line;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Merges two lists that are each already in ascending X order into one ascending list.
        /// Both inputs are consumed: the caller's lists are empty afterwards. Example: left [1,4]
        /// and right [2,3] take 1, 2, 3 from the heads, then 4 is appended by the tail loop, giving
        /// [1,2,3,4]. If either list is empty, the other is copied over unchanged.
        /// </summary>
        public List<nrgVector2> merge(List<nrgVector2> left, List<nrgVector2> right)
        {
            List<nrgVector2> resultList = new List<nrgVector2>();

            //merge two lists by sorted order
            while (left.Count > 0 && right.Count > 0)
            {
                // The `<=` takes the left item on equal X, so points with the same X keep their
                // left-before-right order and the merge is stable.
                if (left.First().X <= right.First().X)
                {
                    resultList.Add(left.First());
                    // Removing index 0 shifts the whole list each time, so the cost grows with the
                    // square of the list length; the loop relies on the removal to move to the
                    // next head.
                    left.RemoveAt(0);
                }
                else
                {
                    resultList.Add(right.First());
                    right.RemoveAt(0);
                }
            }
            // Extra elements go to the end of the list
            while (left.Count > 0)
            {
                resultList.Add(left.First());
                left.RemoveAt(0);
            }
            // At most one of the two tail loops adds anything, because the main loop stops only
            // once one list is empty.
            while (right.Count > 0)
            {
                resultList.Add(right.First());
                right.RemoveAt(0);
            }

            return resultList;
        }
        /// <summary>
        /// Rebuilds the cross-section point sets for the current chainage. The chainage comes from
        /// projecting the map position onto the alignment or from the chainage entry. The section
        /// line is cut at offset offVal and spans alignmentWorkspace.distance. Each listed line
        /// layer, plus an optional elevation profile, is intersected with it. Nothing is rebuilt
        /// when no chainage is found or when toUpdate is false.
        /// </summary>
        private void createIntersection()
        {
            try
            {
                // Map circles are cleared at the start of every run, whether or not a section is
                // produced.
                if (mapObject.Circles.Count() != 0)
                {
                    mapObject.Circles.Clear();
                }
                // A label that does not parse leaves the coordinate at 0, and the run goes on with
                // that point.
                double lat; double.TryParse(labelLat.Text, out lat);
                double longV; double.TryParse(labelLong.Text, out longV);
                // The lat/long is converted with the workspace transformation; Key becomes X and
                // Value becomes Y of the point that is projected onto the alignment.
                KeyValuePair<double, double> enPair = alignmentWorkspace.helper.ENLFromLatLongAlt(lat, longV, 0, 0, 0, 0, alignmentWorkspace.transformation);
                nrgVector2 nrgPoint = new nrgVector2() { X = enPair.Key, Y = enPair.Value };
                nrgAlignmentVector5 alignmentVector5 = new nrgAlignmentVector5();

                // Trim strips the listed letters and spaces from both ends only, so "Left 3.5" and
                // "3.5 Right" both parse as 3.5. Text that still fails to parse sets curOffset to
                // 0.
                double.TryParse(entryOff.Text.Trim(new char[] { ' ', 'L', 'e', 'f', 't', 'R', 'i', 'g', 'h' }), out curOffset);
                // Left-hand offsets are stored as negative numbers, so "Left 3.5" becomes -3.5.
                if (entryOff.Text.Contains("Left"))
                {
                    curOffset = curOffset * -1;
                }
                double chainageVal = -999;

                // When the chainage search panel is hidden, the chainage and offset come from
                // projecting the map position onto the horizontal alignment. When it is visible, the
                // typed chainage and offset are used instead. -999 stays the "no chainage" marker if
                // neither path yields a value.
                if (alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(nrgPoint, ref alignmentVector5) && gridSearchMenu.IsVisible == false)
                {
                    chainageVal = alignmentVector5.chainage;
                    curOffset = alignmentVector5.offset;
                }
                else if (gridSearchMenu.IsVisible)
                {
                    // The parse is tried in three forms depending on how the chainage was typed;
                    // each failure falls back to the -999 marker.
                    double val = -999;
                    // A "0+" prefix marks a chainage under one thousand, written with a station
                    // separator such as "0+125".
                    if (entryCh.Text.StartsWith("0+"))
                    {
                        // Trim('+') removes only a plus at either end, so "0+125" is unchanged;
                        // TrimStart('0') then gives "+125", which parses as 125. "0+000" becomes
                        // "+000" and parses as 0.
                        if (double.TryParse(entryCh.Text.Trim(new char[] { '+' }).TrimStart(new char[] { '0' }), out val))
                        {
                            chainageVal = val;
                        }
                        else
                        {
                            chainageVal = -999;
                        }
                    }
                    else if (entryCh.Text.Contains("+"))
                    {
                        // Any other chainage with a separator has the plus removed, so "1+250"
                        // parses as 1250.
                        if (double.TryParse(entryCh.Text.Replace("+", ""), out val))
                        {
                            chainageVal = val;
                        }
                        else
                        {
                            chainageVal = -999;
                        }
                    }
                    else
                    {
                        // Text without a separator is read as a plain number.
                        if (double.TryParse(entryCh.Text, out val))
                        {
                            chainageVal = val;
                        }
                        else
                        {
                            chainageVal = -999;
                        }
                    }
                }

                #region Chainage and offset 
                // The section is cut at this centre offset, which stays 0 unless the offset-centre
                // panel is shown. curOffset is only used for the marker line in the drawing.
                double offVal = 0;
                if (gridOffsetCenter.IsVisible == true)
                {
                    double.TryParse(entryOffsetCenter.Text, out offVal);
                }
                // toUpdate is set false once an elevation section has been taken, so later calls
                // change nothing until something sets it back.
                if (chainageVal != -999 && toUpdate == true)
                {
                    // When the workspace is not locked, each new section resets zoom and pan so it
                    // opens at full view.
                    if (!alignmentWorkspace.locked)
                    {
                        scale.scaleX = 1;
                        scale.scaleY = 1;
                        scale.transX = 0;
                        scale.transY = 0;
                        x = 0;
                        y = 0;
                    }
                    // The end points lie half the section width either side of the centre offset.
                    // For example, distance 40 and offVal 0 give offsets -20 and +20.
                    nrgVector2 leftPoint = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(chainageVal, offVal - alignmentWorkspace.distance / 2);
                    nrgVector2 rightPoint = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(chainageVal, offVal + alignmentWorkspace.distance / 2);
                    nrgVector2 chainagePoint = alignmentWorkspace.Alignments.horizontal.CoordsAtChAndOffset(chainageVal, offVal);
                    nrgVector2 tempChPoint = new nrgVector2() { X = chainagePoint.X, Y = chainagePoint.Y };
                    nrgAlignmentVector5 tempChVector = new nrgAlignmentVector5();
                    // The centre point is projected back onto the alignment only to learn which
                    // alignment element it falls on. That element index is passed to Compare for
                    // every crossing.
                    alignmentWorkspace.Alignments.horizontal.getChainageAndOffset(tempChPoint, ref tempChVector);
                    int currentElementIndex = tempChVector.element;
                    // This value is passed below as the bearing of the section line when it is
                    // intersected with each line segment.
                    double BearingRPToLP = helpers.RPC(leftPoint.X, leftPoint.Y, rightPoint.X, rightPoint.Y);

                    Dictionary<string, List<nrgVector2>> temp = new Dictionary<string, List<nrgVector2>>();
                    // Only layer names in crossSectionLineList that also exist in dictionaryLines
                    // are cut. Each layer yields its own point list.
                    foreach (string item in crossSectionLineList)
                    {
                        if (dictionaryLines.ContainsKey(item))
                        {
                            List<Line> lineList = dictionaryLines[item];
                            List<nrgVector2> lineSectionList = new List<nrgVector2>();
                            foreach (Line line in lineList)
                            {
                                // Each pair of neighbouring vertices is tested as one segment; a
                                // line with fewer than two vertices adds nothing.
                                for (int i = 0; i < line.coords.Count() - 1; i++)
                                {
                                    short a = helpers.functionOnLine3(leftPoint.X, leftPoint.Y, rightPoint.X, rightPoint.Y, line.coords[i].x, line.coords[i].y, 0.001);
                                    short b = helpers.functionOnLine3(leftPoint.X, leftPoint.Y, rightPoint.X, rightPoint.Y, line.coords[i + 1].x, line.coords[i + 1].y, 0.001);
                                    // The segment is only a candidate when its two ends give
                                    // different results from functionOnLine3 against the section
                                    // line (tolerance 0.001).
                                    if (a != b)
                                    {
                                        // The segment bearing is written into the shared Line
                                        // object, so it is overwritten by each candidate segment
                                        // of that line.
                                        line.brg = helpers.RPC(line.coords[i].x, line.coords[i].y, line.coords[i + 1].x, line.coords[i + 1].y);
                                        // -999 marks a vertex without height; a segment touching
                                        // one gives no section point.
                                        if (line.coords[i].z != -999 && line.coords[i+1].z != -999)
                                        {
                                            nrgVector3 intersectPoint = helpers.IntersectTwoBrgLines(line.coords[i].x, line.coords[i].y, line.brg, leftPoint.X, leftPoint.Y, BearingRPToLP);
                                            // The bearing-line intersection is kept only if it
                                            // also passes functionInBox1 against both the segment
                                            // and the section line, so crossings beyond either end
                                            // are dropped.
                                            if (helpers.functionInBox1(line.coords[i].x, line.coords[i].y, line.coords[i + 1].x, line.coords[i + 1].y, intersectPoint.X, intersectPoint.Y) && helpers.functionInBox1(leftPoint.X, leftPoint.Y, rightPoint.X, rightPoint.Y, intersectPoint.X, intersectPoint.Y))
                                            {
                                                // The height is interpolated along the segment by
                                                // distance from its first vertex. For example,
                                                // heights 10 and 14 over a 20-long segment give 11
                                                // at 5 along, if the interpolation is linear.
                                                intersectPoint.Z = helpers.FNInterpolateY(0, line.coords[i].z, helpers.FNDistance(line.coords[i].x, line.coords[i].y, line.coords[i + 1].x, line.coords[i + 1].y), line.coords[i + 1].z, helpers.FNDistance(line.coords[i].x, line.coords[i].y, intersectPoint.X, intersectPoint.Y));

                                                nrgVector2 intersectPoint2d = new nrgVector2() { X = intersectPoint.X, Y = intersectPoint.Y };
                                                nrgAlignmentVector5 vector5 = new nrgAlignmentVector5();
                                                // Compare is given the current element and the one
                                                // before it; only points it accepts are added, using
                                                // the offset it fills into vector5.
                                                if (alignmentWorkspace.Alignments.horizontal.Compare(intersectPoint2d, currentElementIndex, vector5, currentElementIndex - 1))
                                                {
                                                    // Section points store the offset from the alignment
                                                    // as X and the height as Y, so each layer becomes a
                                                    // profile across the road.
                                                    nrgVector2 interPoint = new nrgVector2() { X = vector5.offset, Y = intersectPoint.Z };
                                                    lineSectionList.Add(interPoint);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The points are put in order by mergeSort before drawing, because
                            // crossings are collected per segment, not in order along the section.
                            lineSectionList = mergeSort(lineSectionList);

                            // A layer with fewer than two crossings cannot form a polyline, so it
                            // is left out.
                            if (lineSectionList.Count() >= 2)
                            {
                                temp.Add(item, lineSectionList);
                            }
                        }
                    }

                    // The elevation profile is fetched only once per request. The flags are
                    // cleared and the play button is shown again, which pauses further updates.
                    if (elevationFlag == true)
                    {
                        List<nrgVector2> elevationList = getElevationData(chainageVal, offVal);
                        if (elevationList != null)
                        {
                            temp.Add("Google Section", elevationList);
                        }
                        elevationFlag = false;
                        toUpdate = false;
                        buttonCrossSectionPause.Image = "Play.png";
                    }
                    // setIntersectPoints takes over when at least one point list exists. Otherwise
                    // the canvas is redrawn with its no-data message.
                    if (temp.Count() >= 1)
                    {
                        setIntersectPoints(temp);
                    }
                    else
                    {
                        isData = false;
                        redrawCanvas();
                    }
                }
                #endregion
            }
            catch
            {
                // Any exception during the rebuild hides the section, but no redraw is queued
                // here; the message appears on the next paint.
                isData = false;
            }
        }
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            // The stroke widths below are divided by scaleX, so lines keep about the same
            // on-screen width at any zoom.
            SKCanvas canvas = e.Surface.Canvas;

            using SKPaint sKPaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black,
                StrokeWidth = 2 / (float)scale.scaleX
            };
            using SKPaint chainageLine = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.LightBlue,
                StrokeWidth = 2 / (float)scale.scaleX
            };
            // The surface is cleared on every paint, so each frame is drawn in full from the
            // current state.
            canvas.Clear();
            if (isData == true)
            {
                // Zoom and pan apply to everything drawn below; the rulers use the same pivots.
                canvas.Scale((float)(scale.scaleX), (float)(scale.scaleY), info.Width / 2, info.Height / 2);
                // The translate comes after the scale, so transX and transY are applied in zoomed
                // units, about the canvas centre.
                canvas.Translate(new SKPoint((float)scale.transX, (float)(scale.transY)));
                // The pixel position of offset zero depends on the section's width range
                // minW..maxW. For example, minW -20, maxW 30 and ppw 10 put zero at 200; curOffset
                // -5 then draws the marker at 150.
                if (crossSection.minW < 0 && crossSection.maxW < 0)
                {
                    float origin = crossSection.w;
                    if (curOffset < 0)
                    {
                        // In every branch the marker is a vertical line from the canvas bottom (h)
                        // to the top, at origin plus curOffset times ppw.
                        canvas.DrawLine(origin - ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin - ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                    else if (curOffset >= 0)
                    {
                        canvas.DrawLine(origin + ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin + ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                }
                else if (crossSection.minW < 0 && crossSection.maxW >= 0)
                {
                    float origin = (float)(Math.Abs(crossSection.minW) * crossSection.ppw);
                    if (curOffset < 0)
                    {
                        canvas.DrawLine(origin - ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin - ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                    else if (curOffset >= 0)
                    {
                        canvas.DrawLine(origin + ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin + ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                }
                else if (crossSection.minW >= 0)
                {
                    float origin = 0;
                    if (curOffset < 0)
                    {
                        canvas.DrawLine(origin - ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin - ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                    else if (curOffset >= 0)
                    {
                        canvas.DrawLine(origin + ((float)Math.Abs(curOffset) * crossSection.ppw), crossSection.h, origin + ((float)Math.Abs(curOffset) * crossSection.ppw), 0, chainageLine);
                    }
                }

                // Each stored point list is drawn as a polyline in the zoomed canvas space, in the
                // order the points are stored.
                foreach (string item in dictionaryIntersectPoints.Keys)
                {
                    List<nrgVector2> tempList = dictionaryIntersectPoints[item];
                    // The colour is read per layer from settings under "LineColor" plus the layer
                    // name; a layer without a saved colour is drawn in black.
                    sKPaint.Color = SKColor.Parse(CrossSettings.Current.GetValueOrDefault("LineColor" + item, "#000000"));
                    if (tempList.Count >= 2)
                    {
                        for (int i = 0; i < tempList.Count() - 1; i++)
                        {
                            canvas.DrawLine((float)(tempList[i].X), (float)(tempList[i].Y), (float)(tempList[i + 1].X), (float)(tempList[i + 1].Y), sKPaint);
                        }
                    }
                }
            }
            else
            {
                using SKPaint tsKPaint = new SKPaint
                {
                    TextSize = 20.0f * App.density,
                    Color = SKColors.Black,
                    IsAntialias = true,
                    StrokeWidth = 5,
                    TextScaleX = 1.0f,
                    TextAlign = SKTextAlign.Center
                };
                // The message is centred on the view's canvas size and placed 20 density units
                // below the middle.
                canvas.DrawText("No data to show", canvasView.CanvasSize.Width / 2, (canvasView.CanvasSize.Height / 2) + 20.0f * App.density, tsKPaint);

            }
        }
        /// <summary>
        /// Always returns true, which keeps it usable as a repeating timer callback. The rulers are
        /// queued whenever the scale option is on (a ruler paint without data leaves its flag set).
        /// </summary>
        public Boolean redrawCanvas()
        {
            // Nothing is invalidated while the cross-section panel is hidden.
            if (gridCrossection.IsVisible)
            {
                canvasView.InvalidateSurface();
                if (alignmentWorkspace.scale)
                {
                    // The flags must be set before invalidating, because the ruler paint handlers
                    // draw only while their flag is true.
                    xrepaint = true;
                    yrepaint = true;
                    xScaleCanvasView.InvalidateSurface();
                    yScaleCanvasView.InvalidateSurface();
                }
            }
            return true;
        }
        /// <summary>
        /// Draws the horizontal offset ruler under the section, with major ticks every freq units,
        /// nine minor ticks between them and labels in offset units. It stays in step with the
        /// section by using the same scaleX, transX and horizontal pivot. Nothing is drawn unless
        /// there is data, the scale option is on and the section size is non-zero.
        /// </summary>
        private void xScaleCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (xrepaint && crossSection.wd != 0 && alignmentWorkspace.scale && isData && crossSection.h > 0 && crossSection.w > 0)
            {
                SKImageInfo info = e.Info;
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                // Only horizontal zoom and pan are applied, so the ruler text and tick heights
                // stay fixed vertically.
                canvas.Scale((float)(scale.scaleX), 1, info.Width / 2, info.Height);
                canvas.Translate(new SKPoint((float)scale.transX, 0));


                using SKPaint sKPaint = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 3 / (float)scale.scaleX,
                    StrokeCap = SKStrokeCap.Square
                };

                using SKPaint sKPaint2 = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Blue,
                    StrokeWidth = 5 / (float)scale.scaleX
                };

                using SKPaint sKPaint3 = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 1 / (float)scale.scaleX
                };

                using SKPaint sKPaint4 = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.LightBlue,
                    StrokeWidth = 1 / (float)scale.scaleX
                };

                using SKPaint textSize = new SKPaint
                {
                    TextSize = 7.5f * App.density,
                    Color = SKColors.Black,
                    IsAntialias = true,
                    TextAlign = SKTextAlign.Center,
                    StrokeWidth = 2,
                    TextScaleX = 1.0f / (float)scale.scaleX
                };


                using SKPaint sKPaint1 = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.LightGray,
                    StrokeWidth = 1

                };

                // itrWidth works out to 10·wd·ppw/w, so the value passed to setSegmentScale is a
                // tenth of the canvas width in section units. For example, w 500 and ppw 5 give
                // 100 units across, and setSegmentScale receives 10.
                float itrWidth = 10 * (crossSection.wd / (crossSection.w / crossSection.ppw));
                double freq = setSegmentScale(crossSection.wd / itrWidth);

                // widthInterval is the pixel spacing of major ticks. widthIntervalCount covers the
                // section width and is never less than 10. For example, wd 100 and freq 10 give
                // ceil(10) = 10 intervals.
                float widthInterval = (float)((float)(crossSection.ppw) * freq);
                float widthIntervalCount = (float)(Math.Max(Math.Ceiling(crossSection.wd / freq),10));
                float offSet = 12.5f;
                float height = (float)xScaleCanvasView.CanvasSize.Height;
                float width = (float)xScaleCanvasView.CanvasSize.Width;
                // Text offsets and tick heights are scaled by screen density so the ruler looks
                // the same size on every device.
                float textOffSet = (float)(offSet * App.density);
                float subLineHeight = (float)(10 * App.density);
                float subLineHeightSmall = (float)(5 * App.density);
                // Unless the view is centred by offset, the position of zero follows the same
                // three width-range cases as the cross-section marker line. Every branch clears
                // xrepaint and returns.
                if (!alignmentWorkspace.centeredByOffset)
                {
                    if (crossSection.minW < 0 && crossSection.maxW >= 0)
                    {
                        // When the section crosses zero, ticks run both ways from offset zero,
                        // which lies |minW|·ppw pixels from the left.
                        float origin = (float)(Math.Abs(crossSection.minW) * crossSection.ppw);
                        float zeroMail = (float)(crossSection.maxW * crossSection.ppw);
                        float ppw = (float)crossSection.ppw;
                        // The loop includes i = widthIntervalCount, and the tick at zero is left
                        // unlabelled.
                        for (int i = 0; i <= widthIntervalCount; i++)
                        {
                            canvas.DrawLine(origin + widthInterval * i, height, origin + widthInterval * i, height - subLineHeight, sKPaint);
                            if (i > 0)
                            {
                                canvas.DrawText("" + (freq * i), origin + widthInterval * i, height - textOffSet, textSize);
                            }
                            // Minor ticks divide each major interval into tenths with shorter,
                            // thinner strokes.
                            for (int j = 1; j < 10; j++)
                            {
                                canvas.DrawLine(origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                            }
                        }
                        // The left-hand ticks mirror the right-hand ones, with labels prefixed by
                        // a minus sign.
                        for (int i = 0; i <= widthIntervalCount; i++)
                        {
                            canvas.DrawLine(origin - widthInterval * i, height, origin - widthInterval * i, height - subLineHeight, sKPaint);
                            if (i > 0)
                            {
                                canvas.DrawText("-" + (freq * i), origin - widthInterval * i, height - textOffSet, textSize);
                            }
                            for (int j = 1; j < 10; j++)
                            {
                                canvas.DrawLine(origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                            }
                        }
                        // One more labelled tick is drawn past the loop range on each side, at
                        // widthIntervalCount + 1 intervals.
                        float index = widthIntervalCount + 1;
                        float indexNeg = widthIntervalCount + 1;
                        // The taller blue line marks offset zero.
                        canvas.DrawLine(origin, height, origin, 2, sKPaint2);
                        canvas.DrawLine(origin + widthInterval * index, height, origin + widthInterval * index, height - subLineHeight, sKPaint);
                        canvas.DrawLine(origin - widthInterval * indexNeg, height, origin - widthInterval * indexNeg, height - subLineHeight, sKPaint);
                        canvas.DrawText("" + (freq * index), origin + widthInterval * index, height - textOffSet, textSize);
                        canvas.DrawText("" + (freq * -indexNeg), origin - widthInterval * indexNeg, height - textOffSet, textSize);
                        // A light-grey rule along the top spans both outer ticks.
                        canvas.DrawLine(origin + widthInterval * index, 1, origin - widthInterval * indexNeg, 1, sKPaint1);
                        xrepaint = false;
                        return;
                    }
                    else if (crossSection.minW < 0 && crossSection.maxW < 0)
                    {
                        // When all offsets are negative, zero is placed at the right edge of the
                        // ruler canvas and ticks run leftward only.
                        float origin = (float)(width);
                        for (int i = 0; i <= widthIntervalCount; i++)
                        {
                            canvas.DrawLine(origin - widthInterval * i, height, origin - widthInterval * i, height - subLineHeight, sKPaint);
                            if (i > 0)
                            {
                                canvas.DrawText("-" + (freq * i), origin - widthInterval * i, height - textOffSet, textSize);
                            }
                            for (int j = 1; j < 10; j++)
                            {
                                canvas.DrawLine(origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                            }
                        }
                        float index = widthIntervalCount + 1;
                        canvas.DrawLine(origin, height, origin, 2, sKPaint2);
                        // This extra tick sits one interval beyond the number of whole intervals
                        // that fit in the canvas width, while the last label is placed at index
                        // intervals.
                        canvas.DrawLine(origin - widthInterval * (float)(Math.Round(origin / widthInterval) + 1), height, origin - widthInterval * (float)(Math.Round(origin / widthInterval) + 1), height - subLineHeight, sKPaint);
                        canvas.DrawLine(origin + widthInterval * 1, height, origin + widthInterval * 1, height - subLineHeight, sKPaint);
                        canvas.DrawText("-" + (freq * index), origin - widthInterval * index, height - textOffSet, textSize);
                        canvas.DrawLine(origin + widthInterval * index, 1, origin - widthInterval * index, 1, sKPaint1);
                        xrepaint = false;
                        return;

                    }
                    else if (crossSection.minW >= 0)
                    {
                        // When all offsets are non-negative, zero is at the left edge and ticks
                        // run rightward only.
                        float origin = (float)(0);
                        float zeroMail = (float)(crossSection.maxW * crossSection.ppw);
                        float ppw = (float)crossSection.ppw;
                        for (int i = 0; i <= widthIntervalCount; i++)
                        {
                            canvas.DrawLine(origin + widthInterval * i, height, origin + widthInterval * i, height - subLineHeight, sKPaint);
                            if (i > 0)
                            {
                                canvas.DrawText("" + (freq * i), origin + widthInterval * i, height - textOffSet, textSize);
                            }
                            for (int j = 1; j < 10; j++)
                            {
                                canvas.DrawLine(origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                            }
                        }
                        float index = widthIntervalCount + 1;
                        canvas.DrawLine((float)origin, height, (float)origin, 2, sKPaint2);
                        canvas.DrawLine(origin + widthInterval * index, height, origin + widthInterval * index, height - subLineHeight, sKPaint);
                        canvas.DrawLine(origin - widthInterval * 1, height, origin - widthInterval * 1, height - subLineHeight, sKPaint);
                        canvas.DrawText("" + (freq * index), origin + widthInterval * index, height - textOffSet, textSize);
                        canvas.DrawLine(origin + widthInterval * index, 1, origin - widthInterval * index, 1, sKPaint1);
                        xrepaint = false;
                        return;
                    }
                }
                else
                {
                    // In centred mode the ruler centre shows offsetCenter and the labels count
                    // from it. For example, offsetCenter 5 and freq 2 label the first ticks 7 and
                    // 3.
                    float origin = (float)(width / 2);
                    for (int i = 0; i <= widthIntervalCount; i++)
                    {
                        canvas.DrawLine(origin + widthInterval * i, height, origin + widthInterval * i, height - subLineHeight, sKPaint);
                        // A label that would read 0 is skipped; the zero position is shown by the
                        // blue line instead.
                        if (i > 0 && alignmentWorkspace.offsetCenter + freq * i != 0)
                        {
                            canvas.DrawText("" + (alignmentWorkspace.offsetCenter + (freq * i)), origin + widthInterval * i, height - textOffSet, textSize);
                        }
                        for (int j = 1; j < 10; j++)
                        {
                            canvas.DrawLine(origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin + ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                        }
                    }
                    for (int i = 0; i <= widthIntervalCount; i++)
                    {
                        canvas.DrawLine(origin - widthInterval * i, height, origin - widthInterval * i, height - subLineHeight, sKPaint);
                        if (i > 0 && alignmentWorkspace.offsetCenter - freq * i != 0)
                        {
                            canvas.DrawText("" + (alignmentWorkspace.offsetCenter - (freq * i)), origin - widthInterval * i, height - textOffSet, textSize);
                        }
                        for (int j = 1; j < 10; j++)
                        {
                            canvas.DrawLine(origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height, origin - ((widthInterval * i) + ((widthInterval / 10) * j)), height - subLineHeightSmall, sKPaint3);
                        }
                    }
                    float index = widthIntervalCount + 1;
                    if (alignmentWorkspace.offsetCenter != 0)
                    {
                        canvas.DrawText("" + alignmentWorkspace.offsetCenter, origin, height - textOffSet, textSize);
                    }
                    // The blue line is moved to where offset zero falls: with offsetCenter 5, ppw
                    // 10 and a 600-wide canvas, it sits at 300 - 50 = 250.
                    canvas.DrawLine((origin - (float)(alignmentWorkspace.offsetCenter * crossSection.ppw)), height, (origin - (float)(alignmentWorkspace.offsetCenter * crossSection.ppw)), 2, sKPaint2);
                    canvas.DrawLine(origin + widthInterval * index, height, origin + widthInterval * index, height - subLineHeight, sKPaint);
                    canvas.DrawLine(origin - widthInterval * index, height, origin - widthInterval * index, height - subLineHeight, sKPaint);
                    if (alignmentWorkspace.offsetCenter + (freq * index) != 0)
                    {
                        canvas.DrawText("" + (alignmentWorkspace.offsetCenter + (freq * index)), origin + widthInterval * index, height - textOffSet, textSize);
                    }
                    if (alignmentWorkspace.offsetCenter + (freq * -index) != 0)
                    {
                        canvas.DrawText("" + (alignmentWorkspace.offsetCenter + (freq * -index)), origin - widthInterval * index, height - textOffSet, textSize);
                    }
                    canvas.DrawLine(origin + widthInterval * index, 1, origin - widthInterval * index, 1, sKPaint1);
                    xrepaint = false;
                    return;
                }
            }
        }
        /// <summary>
        /// Applies the tapped colour button's background to the preview frame and to the swatch of
        /// the line row being edited, then returns from the colour picker to the line list.
        /// </summary>
        void colorButtonClicked(Object sender, EventArgs e)
        {
            Button button = (Button)sender;
            colorFrame2.BackgroundColor = button.BackgroundColor;
            // Row 0 keeps its swatch as child 1, while the other rows keep it as child 3.
            if (curLineID == 0)
            {
                listLineGrid[0].Children[1].BackgroundColor = button.BackgroundColor;
            }
            else
            {
                listLineGrid[curLineID].Children[3].BackgroundColor = button.BackgroundColor;

            }
            Label tempLabel = (Label)listLineGrid[curLineID].Children[0];
            // The picker is hidden and the list is shown again after each pick.
            gridSimpleColorPicker.IsVisible = false;
            gridLinesList.IsVisible = true;
        }
        /// <summary>
        /// Toggles a settings panel open or closed and saves the new state under a key chosen by
        /// the panel's ClassId. It relies on a fixed layout, and the casts throw if the layout
        /// differs.
        /// </summary>
        void collapseAndExpand(object sender, EventArgs e)
        {
            Grid buttonObj = (Grid)sender;
            // The tapped Grid sits in a StackLayout whose first child holds the arrow button as
            // its second child. The grid's grandparent holds the collapsible body as its second
            // child.
            StackLayout buttonObjParent2 = (StackLayout)((StackLayout)buttonObj.Parent).Children[0];
            StackLayout buttonObjParent = (StackLayout)buttonObj.Parent.Parent;
            Button buttonImage = (Button)buttonObjParent2.Children[1];
            // An up arrow means the panel is open, so this branch closes it. An image that is
            // neither arrow leaves everything unchanged.
            if ((string)buttonImage.Image == "DropUp.png")
            {
                // "0" is saved as collapsed. A body with an unlisted ClassId is still toggled, but
                // its state is not saved.
                if (buttonObjParent.Children[1].ClassId == "file")
                {
                    CrossSettings.Current.AddOrUpdateValue("fileExpanded", "0");
                }
                else if (buttonObjParent.Children[1].ClassId == "settings")
                {
                    CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "0");
                }
                else if (buttonObjParent.Children[1].ClassId == "map")
                {
                    CrossSettings.Current.AddOrUpdateValue("mapExpanded", "0");
                }
                else if (buttonObjParent.Children[1].ClassId == "crossSection")
                {
                    CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "0");
                }
                // The body is hidden and the arrow turned down, so the next tap takes the expand
                // branch.
                buttonObjParent.Children[1].IsVisible = false;
                buttonImage.Image = "DropDown.png";
            }
            else if ((string)buttonImage.Image == "DropDown.png")
            {
                // "1" is saved as expanded, using the same four ClassId keys as the collapse
                // branch.
                if (buttonObjParent.Children[1].ClassId == "file")
                {
                    CrossSettings.Current.AddOrUpdateValue("fileExpanded", "1");
                }
                else if (buttonObjParent.Children[1].ClassId == "settings")
                {
                    CrossSettings.Current.AddOrUpdateValue("settingsExpanded", "1");
                }
                else if (buttonObjParent.Children[1].ClassId == "map")
                {
                    CrossSettings.Current.AddOrUpdateValue("mapExpanded", "1");
                }
                else if (buttonObjParent.Children[1].ClassId == "crossSection")
                {
                    CrossSettings.Current.AddOrUpdateValue("crossSectionExpanded", "1");
                }
                // The body is shown and the arrow turned up, ready for the next collapse.
                buttonObjParent.Children[1].IsVisible = true;
                buttonImage.Image = "DropUp.png";
            }
        }
    }
}
