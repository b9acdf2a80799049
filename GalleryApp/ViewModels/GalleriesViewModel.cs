/*
 * Fills an observable list of galleries from App.DataService when LoadItemsCommand runs, and
 * replaces whatever the list held before.
 */
using GalleryLib.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class GalleriesViewModel : BaseViewModel
    {
        public ObservableCollection<Gallery> Galleries { get; set; }
        public Command LoadItemsCommand { get; set; }
        public GalleriesViewModel()
        {
            Title = "Custom Galleries";
            Galleries = new ObservableCollection<Gallery>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public async Task ExecuteLoadItemsCommand()
        {
            // IsBusy stops loads from overlapping: a run that starts while another is in progress
            // returns at once.
            if (IsBusy)
                return;

            IsBusy = true;

            Galleries.Clear();
            var items = await App.DataService.GetGalleries();
            foreach (var item in items)
            {
                Galleries.Add(item);
            }

            IsBusy = false;
        }
    }
}
