// Stands in for Amporis.Xamarin.Forms.ColorPicker: the colour dialog asks the host (or a test) for a colour.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Amporis.Xamarin.Forms.ColorPicker
{
    public class ColorDialogSettings
    {
        public int SliderWidth { get; set; }
        public bool EditAlfa { get; set; } = true;
    }

    public static class ColorPickerDialog
    {
        /// <summary>Hook: shows the dialog (title, starting colour) and gives the chosen colour, or null when cancelled.</summary>
        public static Func<string, Color, Task<Color?>> Ask { get; set; }

        public static async Task<Color> Show(Layout parent, string title, Color defaultColor, ColorDialogSettings settings = null)
        {
            var chosen = Ask == null ? null : await Ask(title, defaultColor);
            return chosen ?? defaultColor;
        }
    }
}
