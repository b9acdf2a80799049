// Stands in for SkiaSharp.Views.Forms: a canvas view that paints on a real raster surface of its size and keeps what was painted.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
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

    public class SKCanvasView : View
    {
        const int DefaultSize = 300;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>What the last paint drew.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Width > 0 ? (int)Width : DefaultSize, Height > 0 ? (int)Height : DefaultSize);
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            Snapshot = surface.Snapshot();
        }
    }
}
