/*
 * Holds the asset that a viewer page binds to, under a fixed title.
 */
using GalleryLib.Models.Assets;

namespace GalleryApp.ViewModels
{
    public class ViewerViewModel : BaseViewModel
    {
        public IAsset Asset { get; set; }

        public ViewerViewModel(IAsset asset)
        {
            Title = "Viewer";

            Asset = asset;
        }
    }
}
