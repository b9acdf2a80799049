/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlobalTheme : ResourceDictionary
    {
        public GlobalTheme()
        {
            // Without this call the XAML-defined resources never load into the dictionary.
            InitializeComponent();
        }
    }
}
