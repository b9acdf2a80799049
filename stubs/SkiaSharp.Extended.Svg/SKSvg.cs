// Stands in for SkiaSharp.Extended.Svg: loads an SVG into a picture, handing on to Svg.Skia.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        public SKPicture Picture { get; private set; }

        public SKRect ViewBox => Picture?.CullRect ?? SKRect.Empty;

        public SKPicture Load(Stream stream)
        {
            var svg = new global::Svg.Skia.SKSvg();
            return Picture = svg.Load(stream);
        }
    }
}
