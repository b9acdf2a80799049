/*
 * Presents one asset as a castable item. The title comes from the asset's name, and the inherited
 * cast toolbar command is pointed back at this view model.
 */
using GalleryApp.Views;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class ItemDetailViewModel : ChromecastableViewModel
    {
        public ItemDetailViewModel(IAsset asset = null)
        {
            Title = asset?.Name;
            Asset = asset;

            (ChromeCastCommand as ChromecastToolbarCommand).ViewModel = this;

        }

        /// <summary>
        /// Opens the output-device screen through the inherited OnShowOutputsScreen.
        /// </summary>
        public async Task ClickedAsync()
        {
            OnShowOutputsScreen();
        }
    }
}
