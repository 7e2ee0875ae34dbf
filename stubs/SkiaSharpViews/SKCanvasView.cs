// Stand-in for SkiaSharp.Views.Forms (package not served here): SKCanvasView and
// SKPaintSurfaceEventArgs. InvalidateSurface paints at once on a raster SKSurface of CanvasSize pixels
// and keeps the picture in LastImage, so the host can save it as PNG.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        // Device pixels per device-independent unit; the host sets it to the screen density.
        public static double PixelDensity = 1;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The view's size in device pixels; 0x0 until the view has a size.
        public SKSize CanvasSize =>
            Width > 0 && Height > 0
                ? new SKSize((float)Math.Round(Width * PixelDensity), (float)Math.Round(Height * PixelDensity))
                : SKSize.Empty;

        // The picture of the last paint; null before the first one.
        public SKImage LastImage { get; private set; }

        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo((int)size.Width, (int)size.Height);
            if (info.Width < 1 || info.Height < 1)
                return;
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                LastImage?.Dispose();
                LastImage = surface.Snapshot();
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }
}
