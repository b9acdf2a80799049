/*
 * Holds a gallery and its assets for binding. Both are plain auto-properties set from outside, and
 * neither raises change notifications.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using GalleryLib.Models;
using GalleryLib.Models.Assets;

namespace GalleryApp.ViewModels
{
    public class CustomGalleryViewModel : BaseViewModel
    {
        public Gallery Gallery { get; set; }
        public ObservableCollection<IAsset> Assets { get; set; }
        public CustomGalleryViewModel()
        {
        }
    }


}
