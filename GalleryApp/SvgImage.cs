/*
 * Renders an SVG fetched from a URI as a Frame holding a SkiaSharp canvas. Setting SvgSource
 * invalidates the canvas, and each paint pass downloads the file again, parses it and draws it
 * scaled to fit and centred. A null source or a failed download leaves the canvas blank.
 */
using System;
using System.IO;
using System.Net;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalleryApp
{
    public class SvgImage : Frame
    {
        private readonly SKCanvasView _canvasView = new SKCanvasView();


        public Uri SvgSource
        {
            get
            {
                return (Uri)this.GetValue(SvgSourceProperty);
            }
            set
            {
                this.SetValue(SvgSourceProperty, value);
            }
        }


        /// <summary>
        /// The change callback makes every new SvgSource value trigger a fresh paint pass.
        /// </summary>
        public static readonly BindableProperty SvgSourceProperty = BindableProperty.Create(
            nameof(SvgSource), typeof(Uri),  typeof(SvgImage), propertyChanged: RedrawCanvas);


        public SvgImage()
        {
            Padding = 0;
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            Content = _canvasView;
            // Painting happens only in this handler, driven by the canvas's own surface
            // invalidations.
            _canvasView.PaintSurface += CanvasViewOnPaintSurface;
        }


        private static void RedrawCanvas(
            BindableObject bindable, object oldvalue, object newvalue)
        {
            (bindable as SvgImage)?._canvasView.InvalidateSurface();
        }

        private void CanvasViewOnPaintSurface(
            object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
            // Clearing first means a null source or failed fetch shows nothing instead of the
            // previous drawing.
            canvas.Clear();

            if (SvgSource == null)
            {
                return;
            }

            Stream stream;
            try
            {
                // The download runs synchronously inside the paint handler and is repeated on
                // every redraw.
                stream = WebRequest.Create(SvgSource).GetResponse().GetResponseStream();
            }
            catch (WebException)
            {
                // The SVG cannot be fetched, so the canvas stays clear
                return;
            }

            using (stream)
            {
                SKSvg svg = new SKSvg();
                svg.Load(stream);

                SKImageInfo info = args.Info;
                // The transforms compose so the view box centre lands on the canvas centre: move
                // the origin to the canvas middle, scale, then shift by the view box midpoint.
                canvas.Translate((float) info.Width / 2, (float) info.Height / 2);
                SKRect rect = svg.ViewBox;

                float xRatio = info.Width / rect.Width;
                float yRatio = info.Height / rect.Height;
                // The smaller ratio keeps the whole image visible; a 200x100 canvas with a 50x50
                // view box gives ratios 4 and 2, so it draws at 100x100.
                float ratio = Math.Min(xRatio, yRatio);

                canvas.Scale(ratio);
                canvas.Translate(-rect.MidX, -rect.MidY);
                canvas.DrawPicture(svg.Picture);
            }
        }
    }
}
