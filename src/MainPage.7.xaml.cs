/*
 * Draws the vertical elevation ruler beside the cross-section, converts polyline coordinates into
 * canvas pixels, and keeps the horizontal pan centred when the view is locked. setIntersectPoints
 * does the main work: it measures the data's bounds, picks a pixels-per-unit scale, stores the
 * mapping in crossSection, fills dictionaryIntersectPoints and then asks for a redraw. The y-scale
 * painter reads those crossSection values, plus the shared scale zoom and pan, to place its ticks
 * at the same heights as the profile. getOldScale and setNewScale form a pair: the first remembers
 * which world X sits at the view centre, and the second sets scale.transX so that X stays centred
 * after the mapping changes. The remaining helpers rebuild the grid layout with or without the
 * rulers and fill the colour-picker controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AlignmentViewer.workspace.dataTypes;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using nrgFileRead;

namespace AlignmentViewer
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Paints the ruler only when yrepaint is set, the scale option is on and a non-empty
        /// mapping exists, then clears yrepaint so later paint events skip the work. Which branch
        /// runs depends on where elevation 0 falls relative to the data's range.
        /// </summary>
        private void yScaleCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // hd, h and w must be non-zero because the tick spacing divides by hd and by h/ppw. A
            // flat profile (hd == 0) therefore draws no ruler.
            if (yrepaint == true && crossSection.hd != 0 && alignmentWorkspace.scale && isData && crossSection.h > 0 && crossSection.w > 0)
            {
                var info = e.Info;
                var canvas = e.Surface.Canvas;
                canvas.Clear();
                
                // Applies the same vertical zoom, pivoting on the vertical middle, and the same
                // vertical pan as the main canvas, so the ticks stay level with the profile. Only
                // Y is scaled, which is why the pen widths below are divided by scaleY.
                canvas.Scale(1, (float)scale.scaleY, info.Width, info.Height / 2);
                canvas.Translate(new SKPoint(0, (float)scale.transY));

                

                // A stroke width divided by scaleY comes out at a constant thickness on screen
                // after the canvas is stretched. For example, 3 / 2 = 1.5 units at 2x zoom still
                // draws 3 pixels.
                using var paintScale = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    StrokeWidth = 3f / (float)scale.scaleY,
                    StrokeCap = SKStrokeCap.Round
                };

                using var paintScaleLines = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    StrokeWidth = 1f / (float)scale.scaleY
                };

                // TextSize is divided by scaleY and TextScaleX is multiplied by it. The vertical
                // stretch cancels the first factor and the second restores the width, so labels
                // keep the same on-screen size at any zoom.
                using var paintText = new SKPaint
                {
                    TextSize = 7.5f * App.density/ (float)(scale.scaleY),
                    Color = SKColors.Black,
                    IsAntialias = true,
                    StrokeWidth = 2,
                    TextScaleX = 1* (float)scale.scaleY
                };

                using var paintBaseLine= new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Red,
                    StrokeWidth = 1f / (float)scale.scaleY
                };

                using var paintGrayBorder = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.LightGray,
                    StrokeWidth = 1f
                };

                // The vertical exaggeration multiplies every elevation distance here, the same
                // factor setIntersectPoints uses when it places the points.
                var exag = (float)alignmentWorkspace.vertExag;

                // h / ppw is the number of elevation units the canvas height can show, so hd /
                // increment works out to (h / ppw) / 5. The major tick step aims at about one
                // fifth of the visible height.
                var increment = 5 * (crossSection.hd / (((crossSection.h) / crossSection.ppw)));

                // Rounds that raw step to a readable value. For example, h = 500 and ppw = 10 give
                // 50 units, then 50 / 5 = 10, and setSegmentScale(10) = 10 per major tick.
                var segmentSetter = setSegmentScale(((crossSection.hd) / increment));
                // Number of major ticks drawn in each direction from the anchor: enough to cover
                // hd plus two spare, and never fewer than 5. For example, hd = 37 with a step of
                // 10 gives ceil(3.7) + 2 = 6.
                var segment = (float)Math.Max(Math.Ceiling((((crossSection.hd) / segmentSetter))) + 2, 5);
                // These offsets are in density-scaled pixels: labels start to the right of the
                // long ticks, and the short ticks are half the length of the long ones.
                var labelStart = 12.5f * App.density;
                var numLinesStart = 10f * App.density;
                var littleLineStart = 5f * App.density;
                // Nudges each label down by a fixed on-screen distance, divided by scaleY, so the
                // text sits against its tick at any zoom.
                var scaleLabelOffset = (float)(2.5f * App.density / scale.scaleY);

                //If the min is below the base elevation and the max is above the base elevation center the scale vertically on the base
                if (crossSection.minH < 0 && crossSection.maxH >= 0)
                {
                    // The top of the profile band is h/2 minus half its exaggerated height,
                    // matching baseElevationY in setIntersectPoints. Moving down by maxH units
                    // lands on elevation 0, so segmentLength is the pixel Y of the zero line.
                    var segmentLength = crossSection.h / 2 - crossSection.hd * exag * crossSection.ppw / 2 + crossSection.maxH * crossSection.ppw * exag;
                    // Pixel height of one major step. Both the profile and the ruler use ppw *
                    // exag for one unit of elevation.
                    var segmentHeight = (float)(crossSection.ppw * segmentSetter * exag);
                    // Walks downward from zero; positions below the zero line are labelled with a
                    // leading minus sign.
                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line                       
                            canvas.DrawLine(0f, (segmentLength + (segmentHeight * p)), (numLinesStart), (segmentLength + (segmentHeight * p)), paintScale);
                            // p = 0 is the zero line itself; its label is drawn once after both
                            // loops, so it isn't printed twice.
                            if(p > 0)
                            {
                            canvas.DrawText("-" + (segmentSetter * p), (labelStart), (segmentLength + segmentHeight * p) + (scaleLabelOffset), paintText);
                            }
                        
                        
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            // Draws four minor ticks at 2/10, 4/10, 6/10 and 8/10 of each major
                            // step.
                            canvas.DrawLine(0f, (segmentLength + ((segmentHeight * p) + (segmentHeight / (10)) * n)), littleLineStart, (segmentLength + ((segmentHeight * p) + (segmentHeight / (10)) * n)), paintScaleLines);
                        }
                    }
                    // Mirrors the loop above, walking upward from zero with positive labels.
                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line
                        canvas.DrawLine(0f, (segmentLength - (segmentHeight * p)), (numLinesStart), (segmentLength - (segmentHeight * p)), paintScale);
                        if (p > 0)
                        {
                            canvas.DrawText(((segmentSetter * p) + ""), (labelStart), ((segmentLength - segmentHeight * p) + (scaleLabelOffset)), paintText);
                        }
                            
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            canvas.DrawLine(0f, (segmentLength - ((segmentHeight * p) + (segmentHeight / 10 * n))), littleLineStart, (segmentLength - ((segmentHeight * p) + (segmentHeight / 10 * n))), paintScaleLines);
                        }
                    }

                    // Adds one more major tick beyond the last loop step at each end, together
                    // with its label, so the ruler reaches segment + 1 steps on both sides.
                    canvas.DrawLine(0f, (segmentLength - (segmentHeight * (segment + 1))), (numLinesStart), (segmentLength - (segmentHeight * (segment + 1))), paintScale); //Last main line at the top
                    canvas.DrawLine(0f, (segmentLength + (segmentHeight * (segment + 1))), (numLinesStart), (segmentLength + (segmentHeight * (segment + 1))), paintScale); //Last main line at the bottom                                                                               
                    canvas.DrawText(0 + "", labelStart, (segmentLength) + (scaleLabelOffset), paintText); //0 label
                    canvas.DrawText((segmentSetter * (segment + 1)) + "", labelStart, (segmentLength - segmentHeight * (segment + 1)) + scaleLabelOffset, paintText); //Top pos label
                    canvas.DrawText((segmentSetter * (-(segment + 1))) + "", labelStart, (segmentLength + segmentHeight * (segment + 1)) + scaleLabelOffset, paintText); //bottom neg label
                    // Draws a light vertical border down the right edge of the ruler, spanning
                    // exactly from the lowest to the highest major tick.
                    canvas.DrawLine(yScaleCanvasView.CanvasSize.Width-1, (segmentLength + segmentHeight * (segment + 1)), yScaleCanvasView.CanvasSize.Width-1, (segmentLength - segmentHeight * (segment + 1)), paintGrayBorder);
                   
                    // Clearing the flag means the ruler is redrawn only after other code sets
                    // yrepaint again.
                    yrepaint = false;
                   
                }
                else if (crossSection.minH < 0 && crossSection.maxH < 0) //If segment is below the base elevation adjust the scale to the max value
                {
                    // With the whole profile below zero, segmentLength is the pixel Y of the
                    // data's top, maxH, rather than of zero.
                    var segmentLength = crossSection.h / 2 - crossSection.hd * exag * crossSection.ppw / 2;
                    // Rounds the depth of the lowest point to a readable value that becomes the
                    // anchor label. For example, minH = -23 gives setSegmentScale(23) = 20.
                    var maxSegmentDif = setSegmentScale(Math.Abs(crossSection.minH));
                    var maxDifference = (float)(maxSegmentDif - Math.Abs(crossSection.minH));
                    // |minH| - |maxH| equals hd here, so the anchor sits (hd + maxDifference)
                    // units below the top, which is elevation -maxSegmentDif. For example, minH =
                    // -23 and maxH = -8 give 15 + (20 - 23) = 12 units below -8, which is -20.
                    var extraSpace = ((Math.Abs(crossSection.minH) - Math.Abs(crossSection.maxH)) * crossSection.ppw + maxDifference * crossSection.ppw)*exag;
                    var segmentHeight = (float)(crossSection.ppw * segmentSetter * exag);
                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line                   
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) - (segmentHeight * p)), (numLinesStart), (float)((segmentLength + extraSpace) - (segmentHeight * p)), paintScale);    
                        if(p > 0)
                        {
                            // Moving up reduces the depth, so labels count down from the anchor
                            // magnitude. With an anchor of 20 and a step of 10, the labels above
                            // read 10, 0, -10 and so on.
                            canvas.DrawText(((maxSegmentDif - (segmentSetter * p)) + ""), (labelStart), (((float)((segmentLength + extraSpace - segmentHeight * p)) + scaleLabelOffset)), paintText);
                        }
                            
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) - ((segmentHeight * p) + (segmentHeight / (10)) * n)), littleLineStart, (float)((segmentLength + extraSpace) - ((segmentHeight * p) + (segmentHeight / (10)) * n)), paintScaleLines);
                        }

                    }
                    // Moving down increases the depth, so labels count up from the anchor
                    // magnitude.
                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) + (segmentHeight * p)), (numLinesStart), (float)((segmentLength + extraSpace) + (segmentHeight * p)), paintScale);
                        if(p > 0)
                        {
                            canvas.DrawText(((maxSegmentDif + (segmentSetter * p)) + ""), (labelStart), (float)((segmentLength + extraSpace + segmentHeight * p) + (scaleLabelOffset)), paintText);
                        }
                           
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) + ((segmentHeight * p) + (segmentHeight / 10) * n)), littleLineStart, (float)((segmentLength + extraSpace) + ((segmentHeight * p) + (segmentHeight / 10) * n)), paintScaleLines);
                        }



                    }
                        canvas.DrawLine(0f, ((segmentLength + extraSpace) - (segmentHeight * (segment + 1))), (numLinesStart), ((segmentLength + extraSpace) - (segmentHeight * (segment + 1))), paintScale); //Last main line at the top
                        canvas.DrawLine(0f, ((segmentLength + extraSpace) + (segmentHeight * (segment + 1))), (numLinesStart), ((segmentLength + extraSpace) + (segmentHeight * (segment + 1))), paintScale); //Last main line at the bottom
                        // Labels the anchor tick itself, which both loops skipped at p = 0.
                        canvas.DrawText(maxSegmentDif + "", labelStart, (segmentLength + extraSpace) + scaleLabelOffset, paintText); 
                        // Labels the extra tick above the last loop step, again as a magnitude
                        // below zero.
                        canvas.DrawText((maxSegmentDif + (segmentSetter * (-(segment + 1)))) + "", labelStart, (float)((segmentLength + extraSpace) - segmentHeight * (segment + 1) + scaleLabelOffset), paintText); //Top pos label
                        canvas.DrawText((maxSegmentDif + (segmentSetter * (segment + 1))) + "", labelStart, (float)((segmentLength + extraSpace) + segmentHeight * (segment + 1) + scaleLabelOffset), paintText); //bottom neg label
                    canvas.DrawLine(yScaleCanvasView.CanvasSize.Width - 1, (float)((segmentLength + extraSpace) + segmentHeight * (segment + 1)), yScaleCanvasView.CanvasSize.Width - 1, (float)((segmentLength + extraSpace) - segmentHeight * (segment + 1)), paintGrayBorder);

                    // Stops repeated repaints until the flag is set again.
                    yrepaint = false;
                }
                else if (crossSection.minH >= 0) //If segment is above the base elevation adjust the scale to the min value
                {
                    // With the whole profile at or above zero, segmentLength is the pixel Y of
                    // maxH, the top of the band.
                    var segmentLength = crossSection.h / 2 - crossSection.hd * exag * crossSection.ppw / 2;
                    // The rounded value of the lowest elevation becomes the anchor label. For
                    // example, minH = 12 gives setSegmentScale(12) = 10.
                    var minSegmentDif = setSegmentScale(crossSection.minH);
                    var minDifference = (float)(minSegmentDif - crossSection.minH);
                    // The anchor sits (hd - (minSegmentDif - minH)) units below the top, which
                    // works out to elevation minSegmentDif. For example, minH = 12 and maxH = 30
                    // give 18 - (-2) = 20 units below 30, which is 10.
                    var extraSpace = (crossSection.hd * crossSection.ppw + minDifference * -1 * crossSection.ppw) * exag;
                    var segmentHeight = (float)(crossSection.ppw * segmentSetter * exag);

                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line

                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) - (segmentHeight * p)), (numLinesStart), (float)((segmentLength + extraSpace) - (segmentHeight * p)), paintScale);
                        if (p > 0)
                        {
                            // Elevation grows upward, so labels above the anchor add one step each
                            // time.
                            canvas.DrawText(((minSegmentDif + (segmentSetter * p)) + ""), (labelStart), (float)((segmentLength + extraSpace - segmentHeight * p) + (scaleLabelOffset)), paintText);
                        }
                        
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) - ((segmentHeight * p) + (segmentHeight / (10)) * n)), littleLineStart, (float)((segmentLength + extraSpace) - ((segmentHeight * p) + (segmentHeight / (10)) * n)), paintScaleLines);
                        }

                    }
                    for (var p = 0; p <= segment; p++)
                    {
                        //Main Line
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) + (segmentHeight * p)), (numLinesStart), (float)((segmentLength + extraSpace) + (segmentHeight * p)), paintScale);
                        if (p > 0)
                        {
                            // Labels below the anchor subtract one step each time and can go
                            // negative, below the data's range.
                            canvas.DrawText(minSegmentDif - segmentSetter * p + "", labelStart, (float)((segmentLength + extraSpace + segmentHeight * p) + (scaleLabelOffset)), paintText);
                        }
                          
                        //Smaller lines
                        for (var n = 2; n < 10; n += 2)
                        {
                            canvas.DrawLine(0f, (float)((segmentLength + extraSpace) + ((segmentHeight * p) + (segmentHeight / 10) * n)), littleLineStart, (float)((segmentLength + extraSpace) + ((segmentHeight * p) + (segmentHeight / 10) * n)), paintScaleLines);
                        }


                    }
                        canvas.DrawLine(0f, (float)((segmentLength + extraSpace) - (segmentHeight * (segment + 1))), (numLinesStart), (float)((segmentLength + extraSpace) - (segmentHeight * (segment + 1))), paintScale); //Last main line at the top
                        canvas.DrawLine(0f, (float)((segmentLength + extraSpace) + (segmentHeight * (segment + 1))), (numLinesStart), (float)((segmentLength + extraSpace) + (segmentHeight * (segment + 1))), paintScale); //Last main line at the bottom
                        // Labels the anchor tick, which both loops skipped at p = 0.
                        canvas.DrawText(minSegmentDif + "", labelStart, (float)(((segmentLength + extraSpace)) + scaleLabelOffset), paintText);
                        canvas.DrawText((minSegmentDif + (segmentSetter * (segment + 1))) + "", labelStart, (float)((segmentLength + extraSpace) - segmentHeight * (segment + 1)) + scaleLabelOffset, paintText); //Top pos label
                        canvas.DrawText((minSegmentDif + (segmentSetter * (-(segment + 1)))) + "", labelStart, (float)((segmentLength + extraSpace) + segmentHeight * (segment + 1)) + scaleLabelOffset, paintText); //bottom neg label
                    canvas.DrawLine(yScaleCanvasView.CanvasSize.Width - 1, (float)((segmentLength + extraSpace) + segmentHeight * (segment + 1)), yScaleCanvasView.CanvasSize.Width - 1, (float)((segmentLength + extraSpace) - segmentHeight * (segment + 1)), paintGrayBorder);

                    // Marks the ruler as painted for this branch as well.
                    yrepaint = false;
                }
                
            }
        }

        /// <summary>
        /// Maps a raw value to a readable step or anchor. Any value of 1.5 or less, including zero
        /// and negatives, gives 1; values above 875 give 1000.
        /// </summary>
        private double setSegmentScale(double value)
        {
            // Between 7.5 and 100 the value is rounded to the nearest ten. Math.Round uses
            // round-half-to-even, so 75 gives 80, 85 also gives 80, and 95 gives 100.
            if (value <= 1.5)
                return 1;
            else if (value <= 3.5)
                return 2;
            else if (value <= 7.5)
                return 5;
            else if (value <= 100)
                return Math.Round(value / 10, 0) * 10;
            else if (value <= 125)
                return 100;
            else if (value <= 175)
                return 150;
            else if (value <= 250)
                return 200;
            else if (value <= 350)
                return 300;
            else if (value <= 450)
                return 400;
            else if (value <= 625)
                return 500;
            else if (value <= 875)
                return 750;
            else
                return 1000;
        }

        /// <summary>
        /// Converts each named polyline from data units (X along the line, Y as elevation) into
        /// canvas pixels and stores the result in dictionaryIntersectPoints. It also records the
        /// mapping in crossSection for the rulers and redraws. The input must hold at least one key
        /// whose list is non-empty, because the bounds are seeded from the first entry with First
        /// and Last.
        /// </summary>
        private void setIntersectPoints(Dictionary<string, List<nrgVector2>> dictionaryIntersect)
        {
            // Canvas size is rounded to whole pixels and becomes the target area for the fit.
            var width = Math.Round(canvasView.CanvasSize.Width);           
            var height = Math.Round(canvasView.CanvasSize.Height);
            var exag = (float)(alignmentWorkspace.vertExag);

            // Seeds the bounds from the first polyline. X uses its last and first points, so the
            // loop below must still visit every point to find the true extremes.
            var maxValueX = dictionaryIntersect.First().Value.Last().X;
            var maxValueY = dictionaryIntersect.First().Value.First().Y;
            var lowValueX = dictionaryIntersect.First().Value.First().X;
            var lowValueY = dictionaryIntersect.First().Value.First().Y;

            // Scans every point of every polyline to find the overall X and Y range.
            foreach (var intersect in dictionaryIntersect.Keys)
            {
                var latlonpaths = dictionaryIntersect[intersect];
                for (var i = 0; i < (latlonpaths.Count()); i++)
                {
                    if (latlonpaths[i].Y > maxValueY)
                        maxValueY = latlonpaths[i].Y;
                    if (latlonpaths[i].Y < lowValueY)
                        lowValueY = latlonpaths[i].Y;
                    if (latlonpaths[i].X > maxValueX)
                        maxValueX = latlonpaths[i].X;
                    if (latlonpaths[i].X < lowValueX)
                        lowValueX = latlonpaths[i].X;
                }
            }

            // If widthDif stays 0, pixPerWidthLength keeps its default of 1 before the width / 10
            // cap is applied.
            double widthDif = 0;
            double heightDif = 0;

            double pixPerWidthLength = 1;

            // Width span of the data. When the range crosses zero, |low| + max equals max - low.
            if (lowValueX < 0 && maxValueX >= 0)
            {
                widthDif = Math.Abs(lowValueX) + maxValueX;
            }
            else if (lowValueX < 0 && maxValueX < 0)
            {
                widthDif = Math.Abs(lowValueX);
            }
            else if (lowValueX >= 0)
            {
                widthDif = maxValueX;
            }

            // Height span. Each branch equals maxValueY - lowValueY: for both negative, |low| -
            // |max| is the same difference.
            if (lowValueY < 0 && maxValueY >= 0)
            {
                heightDif = Math.Abs(lowValueY) + maxValueY;
            }
            else if (lowValueY < 0 && maxValueY < 0)
            {
                heightDif = Math.Abs(lowValueY) - Math.Abs(maxValueY);
            }
            else if (lowValueY >= 0)
            {
                heightDif = maxValueY - lowValueY;
            }

            // Fits the width first. If the exaggerated height would then fill the canvas, it fits
            // the height to 80% instead. For example, width 1000 and widthDif 100 give 10 px/unit;
            // heightDif 60 with exag 2 needs 1200 ≥ 800 px, so it becomes 800 / 120 * 0.8 ≈ 5.33.
            if (widthDif != 0)
            {
                pixPerWidthLength = (float)(width / (widthDif));
                if ((pixPerWidthLength * (heightDif * exag)) >= height)
                {
                    pixPerWidthLength = (float)((height / (heightDif * exag)) * .8);
                }
            }

            // Caps the zoom at one tenth of the canvas width per unit, so a very short span isn't
            // blown up.
            if (pixPerWidthLength > width / 10)
            {
                pixPerWidthLength = (width / 10);
            }

            // Publishes the mapping for the y-scale painter and for getOldScale and setNewScale.
            // In the centred branch, ppw and wd are overwritten again.
            crossSection.w = (float)width;
            crossSection.h = (float)height;
            crossSection.minH = (float)lowValueY;
            crossSection.maxH = (float)maxValueY;
            crossSection.minW = (float)lowValueX;
            crossSection.maxW = (float)maxValueX;
            crossSection.ppw = (float)pixPerWidthLength;
            crossSection.wd = (float)widthDif;
            crossSection.hd = (float)heightDif;

            // Clears the old converted points first, because Add below would throw on a key that
            // is already present.
            dictionaryIntersectPoints.Clear();

            //Build the canvas intersDictPoints with the coords to be placed on the canvas
            if (!alignmentWorkspace.centeredByOffset)
            {
                // Uncentred mode places X = lowValueX at the left edge when the data reaches below
                // zero, and X = 0 at the left edge otherwise.
                foreach (var intersect in dictionaryIntersect.Keys)
                {
                    var latlonpaths = dictionaryIntersect[intersect];
                    var convertedPaths = new List<nrgVector2>();

                    foreach (var point in latlonpaths)
                    {
                        double newX = 0;
                        double newY = 0;

                        // Pixel Y of the top of the profile band, which centres the exaggerated
                        // height vertically on the canvas. For example, h = 400, hd = 20, exag = 2
                        // and ppw = 5 give 200 - 100 = 100.
                        var baseElevationY = height / 2 - (heightDif * exag * pixPerWidthLength) / 2;

                        // When the range has negatives, both sub-cases come down to (X -
                        // lowValueX) * ppw. For example, lowValueX = -10 and X = 5 give 15 * ppw.
                        if (lowValueX < 0 && maxValueX < 0)
                        {
                            newX = (Math.Abs(lowValueX) - Math.Abs(point.X)) * pixPerWidthLength; //x difference
                        }
                        else if (lowValueX < 0 && maxValueX >= 0)
                        {
                            if (point.X < 0)
                            {
                                newX = (Math.Abs(lowValueX) - Math.Abs(point.X)) * pixPerWidthLength; //x difference
                            }
                            else
                            {
                                newX = (Math.Abs(lowValueX) + point.X) * pixPerWidthLength; //x difference
                            }
                        }
                        else if (lowValueX >= 0)
                        {
                            newX = (point.X) * pixPerWidthLength;
                        }


                        // All three branches reduce to baseElevationY + (maxValueY - Y) * ppw *
                        // exag, so maxValueY maps to the band top and lowValueY to its bottom.
                        // With the numbers above, these are 100 and 300.
                        if (lowValueY < 0 && maxValueY < 0)
                        {
                            newY = baseElevationY + (Math.Abs(Math.Abs(crossSection.maxH) - Math.Abs(point.Y)) * crossSection.ppw) * exag;
                        }
                        else if (lowValueY < 0 && maxValueY >= 0)
                        {
                            if(point.Y < 0)
                            {
                                newY = baseElevationY + (heightDif * exag * pixPerWidthLength) - (Math.Abs(lowValueY) + point.Y) * pixPerWidthLength * exag;
                            } else
                            {
                                newY = baseElevationY + (maxValueY * pixPerWidthLength * exag) - point.Y * pixPerWidthLength * exag;
                            }
                        }
                        else if (lowValueY >= 0)
                        {

                            newY = baseElevationY + (heightDif * exag * pixPerWidthLength - (point.Y - lowValueY) * pixPerWidthLength * exag);
                        }

                        // Points stay in input order, so the drawing code can join them as a path.
                        convertedPaths.Add(new nrgVector2()
                        {
                            X = newX,
                            Y = newY
                        });
                    }
                    // Reaches this line once per key, so isData is set as soon as any polyline has
                    // been converted.
                    dictionaryIntersectPoints.Add(intersect, convertedPaths);
                    isData = true;
                }
            }
            else
            {
                // Centred mode picks a width so that offsetCenter falls at the canvas middle. The
                // span is twice the larger distance from the centre to either end. For example,
                // data from 0 to 100 with a centre of 30 gives max(30, 70) * 2 = 140.
                if (widthDif != 0)
                {
                    double newHalfLength = 0;
                    double halfLength = 0;
                    // The two if/else pairs take absolute distances from offsetCenter to lowValueX
                    // and to maxValueX, whichever side each lies on.
                    if (lowValueX <= alignmentWorkspace.offsetCenter)
                    {
                        newHalfLength = alignmentWorkspace.offsetCenter - lowValueX;
                    }
                    else
                    {
                        newHalfLength = lowValueX - alignmentWorkspace.offsetCenter;
                    }
                    if (maxValueX >= alignmentWorkspace.offsetCenter)
                    {
                        halfLength = maxValueX - alignmentWorkspace.offsetCenter;
                    }
                    else
                    {
                        halfLength = alignmentWorkspace.offsetCenter - maxValueX;
                    }

                    // Applies the same fit rules as above (height limit at 80%, cap at width / 10)
                    // to the centred span.
                    widthDif = (Math.Max(newHalfLength, halfLength)) * 2;
                    pixPerWidthLength = (float)(width / (widthDif));
                    if ((pixPerWidthLength * (heightDif * exag)) >= height)
                    {
                        pixPerWidthLength = (float)((height / (heightDif * exag)) * .8);
                    }

                    if (pixPerWidthLength > width / 10)
                    {
                        pixPerWidthLength = (width / 10);
                    }

                    // crossSection.ppw must be updated before the loop, because the all-negative Y
                    // branch reads crossSection.ppw rather than the local value.
                    crossSection.ppw = (float)pixPerWidthLength;
                    crossSection.wd = (float)widthDif;
                }


                // Runs whether or not widthDif was zero. With a zero span, the earlier ppw and wd
                // stay in use.
                foreach (var intersect in dictionaryIntersect.Keys)
                {
                    var latlonpaths = dictionaryIntersect[intersect];
                    var convertedPaths = new List<nrgVector2>();

                    foreach (var point in latlonpaths)
                    {
                        double newX = 0;
                        double newY = 0;

                        var baseElevationY = height / 2 - (heightDif * exag * pixPerWidthLength) / 2;

                        // Both branches equal width/2 + (X - offsetCenter) * ppw, placing
                        // offsetCenter at the horizontal middle.
                        if (point.X <= alignmentWorkspace.offsetCenter)
                        {
                            newX = width / 2 - ((alignmentWorkspace.offsetCenter - point.X) * pixPerWidthLength); //x difference
                        }
                        else if (point.X > alignmentWorkspace.offsetCenter)
                        {
                            newX = width / 2 + ((point.X - alignmentWorkspace.offsetCenter) * pixPerWidthLength); //x difference
                        }


                        // Uses the same vertical mapping as the uncentred branch, top at
                        // maxValueY.
                        if (lowValueY < 0 && maxValueY < 0)
                        {
                            newY = baseElevationY + (Math.Abs(Math.Abs(crossSection.maxH) - Math.Abs(point.Y)) * crossSection.ppw) * exag;
                        }
                        else if (lowValueY < 0 && maxValueY >= 0)
                        {
                            if (point.Y < 0)
                            {
                                newY = baseElevationY + (heightDif * exag * pixPerWidthLength) - (Math.Abs(lowValueY) + point.Y) * pixPerWidthLength * exag;
                            }
                            else
                            {
                                newY = baseElevationY + (maxValueY * pixPerWidthLength * exag) - point.Y * pixPerWidthLength * exag;
                            }
                        }
                        else if (lowValueY >= 0)
                        {

                            newY = baseElevationY + (heightDif * exag * pixPerWidthLength - (point.Y - lowValueY) * pixPerWidthLength * exag);
                        }

                        convertedPaths.Add(new nrgVector2()
                        {
                            X = newX,
                            Y = newY
                        });
                    }
                    dictionaryIntersectPoints.Add(intersect, convertedPaths);
                    isData = true;
                }


            }

            // Marks that nothing is available to draw when no polylines were converted.
            if (dictionaryIntersectPoints.Count() == 0 || dictionaryIntersectPoints == null)
            {
                isData = false;
            }

            // When locked, recomputes the pan from the remembered centre so the same spot stays in
            // view after the new mapping.
            if (alignmentWorkspace.locked)
            {
                setNewScale();
            }

            // Triggers drawing after both the points and the pan are set.
            redrawCanvas();

        }

        /// <summary>
        /// Joins three channel values into a "#RRGGBB" string, using toHex for each channel.
        /// </summary>
        public string rgbToHex(double r, double g, double b)
        {
            var rgb = "#";
            var red = toHex(r);
            var green = toHex(g);
            var blue = toHex(b);

            return rgb + red + green + blue;
        }

        /// <summary>
        /// Converts a channel value to two upper-case hex digits. The fraction is dropped by the
        /// int cast, so 15.9 gives "0F".
        /// </summary>
        public string toHex(double rgb)
        {
            var hex = "";
            // Values above 255 give three or more digits, such as "100" for 256, and the resulting
            // string is then longer than seven characters.
            hex = ((int)rgb).ToString("X").ToUpper();

            // Pads single-digit results so that each channel always takes two characters.
            if (hex.Length == 1)
            {
                hex = "0" + hex;
            }
            else if (hex.Length == 0)
            {
                hex = "00";
            }
            return hex;
        }

        /// <summary>
        /// Loads a colour into the picker controls. The text entries, sliders, hex box and preview
        /// frame all receive the same 0 to 255 values.
        /// </summary>
        private void setupColorPicker(Color rgb)
        {
            // Xamarin.Forms stores colour channels as 0 to 1 doubles, so they are scaled to 0 to
            // 255 and rounded.
            var red = Math.Round(rgb.R * 255);
            var green = Math.Round(rgb.G * 255);
            var blue = Math.Round(rgb.B * 255);

            entryR.Text = red.ToString();
            entryG.Text = green.ToString();
            entryB.Text = blue.ToString();
            sliderR.Value = red;
            sliderG.Value = green;
            sliderB.Value = blue;
            // The preview is set from the hex text just built, so the frame shows exactly what the
            // hex box reads.
            entryHex.Text = rgbToHex(red, green, blue);
            colorFrame.BackgroundColor = Color.FromHex(entryHex.Text);
        }

        /// <summary>
        /// Rebuilds the grid as two columns and two rows. A narrow column holds the y ruler, a
        /// short row holds the x ruler, and the main canvas fills the rest.
        /// </summary>
        private void enableScale()
        {
                gridCrossection.Children.Clear();
                gridCrossection.RowDefinitions.Clear();
                gridCrossection.ColumnDefinitions.Clear();
                // Row 0 stretches to fill the height; row 1 is a fixed strip of 10 density-scaled
                // pixels for the x ruler. The columns follow the same pattern.
                gridCrossection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                gridCrossection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10*App.density, GridUnitType.Absolute) });
                gridCrossection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10 * App.density, GridUnitType.Absolute) });
                gridCrossection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Children.Add takes the column first, then the row. The x ruler goes under the
                // canvas, the y ruler to its left, and the bottom-left cell stays empty.
                gridCrossection.Children.Add(xScaleCanvasView, 1, 1);
                gridCrossection.Children.Add(yScaleCanvasView, 0, 0);
                gridCrossection.Children.Add(canvasView, 1, 0);
                // The buttons share the canvas cell and are added after it, so they are drawn on
                // top of it.
                gridCrossection.Children.Add(gridCrossSectionButtons, 1, 0);
                xScaleCanvasView.IsEnabled = true;
                xScaleCanvasView.IsVisible = true;
                yScaleCanvasView.IsEnabled = true;
                yScaleCanvasView.IsVisible = true;
                canvasView.IsEnabled = true;
                canvasView.IsVisible = true;
        }

        /// <summary>
        /// Hides both rulers and lays the grid out as a single cell, with the buttons over the
        /// canvas.
        /// </summary>
        private void disableScale()
        {
            xScaleCanvasView.IsEnabled = false;
            xScaleCanvasView.IsVisible = false;
            yScaleCanvasView.IsEnabled = false;
            yScaleCanvasView.IsVisible = false;
                // The children and definitions are cleared first so that no old row or column is
                // left behind from the two-by-two layout.
                gridCrossection.Children.Clear();
                gridCrossection.RowDefinitions.Clear();
                gridCrossection.ColumnDefinitions.Clear();
                gridCrossection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                gridCrossection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridCrossection.Children.Add(canvasView, 0, 0);
                gridCrossection.Children.Add(gridCrossSectionButtons, 0, 0);
                canvasView.IsEnabled = true;
                canvasView.IsVisible = true;
       
        }

        /// <summary>
        /// Stores the data-space X currently at the middle of the view in offsetXToCenterTo, for
        /// setNewScale to use. It reads the current crossSection and scale.transX, so it reflects
        /// whatever mapping is active when called.
        /// </summary>
        private void getOldScale()
        {
            // Data X at the left edge of the view: minW shifted by the pan in pixels divided by
            // ppw. For example, minW = 0, transX = -200 and ppw = 4 give 50.
            var offsetXNew = crossSection.minW + scale.transX / crossSection.ppw * -1;
            var offsetXEnd = offsetXNew + (crossSection.w / crossSection.ppw);
            // Middle between the left and right edges. With w = 800 the right edge is 50 + 200 =
            // 250, so the centre is 150.
            var center = (offsetXEnd - offsetXNew) / 2 + offsetXNew;

            offsetXToCenterTo = center;
        }

        /// <summary>
        /// Sets scale.transX so that the X stored by getOldScale lands where the current mapping
        /// puts its reference point. It uses the ppw currently in crossSection.
        /// </summary>
        private void setNewScale()
        {
            // In centred mode the reference point is offsetCenter, which setIntersectPoints maps
            // to the canvas middle.
            if (alignmentWorkspace.centeredByOffset)
            {
                // Both branches give transX = (offsetCenter - offsetXToCenterTo) * ppw; the sign
                // of the difference decides the pan direction.
                if (alignmentWorkspace.offsetCenter >= offsetXToCenterTo)
                {
                    scale.transX = ((offsetXToCenterTo - alignmentWorkspace.offsetCenter) * crossSection.ppw) * -1;
                }
                else if (alignmentWorkspace.offsetCenter < offsetXToCenterTo)
                {
                    scale.transX = (alignmentWorkspace.offsetCenter - offsetXToCenterTo) * crossSection.ppw;
                }
            } else
            {
                // In uncentred mode the reference is the midpoint of the data width. Both branches
                // give (centerLine - offsetXToCenterTo) * ppw; for example, 50 and 150 with ppw 4
                // give -400.
                var centerLine = (crossSection.minW + (crossSection.wd / 2));
                if (centerLine >= offsetXToCenterTo)
                {
                    scale.transX = ((offsetXToCenterTo - centerLine) * crossSection.ppw) * -1;
                }
                else if (centerLine < offsetXToCenterTo)
                {
                    scale.transX = (centerLine - offsetXToCenterTo) * crossSection.ppw;
                }

            }
            
        }
    }
}
