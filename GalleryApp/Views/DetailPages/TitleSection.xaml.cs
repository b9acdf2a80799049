/*
 * Code-behind for a compiled-XAML ContentView; its constructor only builds the layout declared in
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views.DetailPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TitleSection : ContentView
	{
		public TitleSection()
		{
			InitializeComponent();
		}
	}
}
