/*
 * Formats a Color as an #AARRGGBB hex string.
 */
using Xamarin.Forms;

namespace GalleryLib.Models
{
    public static class ExtensionMethods
    {
        public static string GetHexString(this Color color)
        {
            // Each channel runs from 0 to 1 and is truncated after scaling, so 0.5 gives 127 (7F).
            // Opaque red yields #FFFF0000.
            var red = (int)(color.R * 255);
            var green = (int)(color.G * 255);
            var blue = (int)(color.B * 255);
            var alpha = (int)(color.A * 255);
            var hex = $"#{alpha:X2}{red:X2}{green:X2}{blue:X2}";

            return hex;
        }
        
    }
    
}
