/*
 * Holds the gallery being edited and adds only that property to what SelectableViewModel provides.
 */
using Xamarin.Forms;
using GalleryLib.Models;

namespace GalleryApp.ViewModels
{
    public class EditGalleryViewModel : SelectableViewModel
    {
        public Gallery Gallery { get; set; }

        public EditGalleryViewModel()
        {
        }

    }

}
