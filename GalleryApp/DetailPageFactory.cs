/*
 * Builds the detail page for an asset by checking its runtime class against five known asset
 * kinds. Each matching page gets its own ItemDetailViewModel wrapping the asset.
 */
using System;
using GalleryApp.ViewModels;
using GalleryApp.Views.DetailPages;
using GalleryLib.Models.Assets;
using Xamarin.Forms;

namespace GalleryApp
{
    public static class DetailPageFactory
    {
        public static ContentPage GetPageForAsset(IAsset asset)
        {
            // A null asset is rejected up front, since every later "is" check would be false
            // anyway and end in the same exception.
            if (asset == null)
            {
                throw new Exception();
            }

            // Checks run top to bottom and the first match wins, so an asset deriving from two of
            // these classes gets the earlier page.
            if (asset is ImageAsset)
            {
                return new ImageDetailPage(new ItemDetailViewModel(asset));
            }

            if (asset is SvgAsset)
            {
                return new SvgDetailPage(new ItemDetailViewModel(asset));
            }

            if (asset is AudioAsset)
            {
                return new AudioDetailPage(new ItemDetailViewModel(asset));
            }

            if (asset is VideoAsset)
            {
                return new VideoDetailPage(new ItemDetailViewModel(asset));
            }

            if (asset is CryptokittiesAsset)
            {
                return new CryptokittiesDetailPage(new ItemDetailViewModel(asset));
            }

            // Any asset class not listed above ends here.
            throw new Exception();
        }
    }
}
