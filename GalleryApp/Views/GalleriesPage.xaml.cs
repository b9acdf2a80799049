/*
 * Code-behind for a page that lists galleries from GalleriesViewModel, which is also the page's
 * binding context, and loads them the first time the page appears while the list is empty.
 * Selecting a gallery looks up its stored asset references, fetches those tokens through
 * App.OpenSeaService and opens CustomGalleryPage. The toolbar and edit buttons open
 * EditGalleryPage with the gallery's current selections. Saving on that page, or deleting a
 * gallery here, triggers Refresh, which reloads the list after a one-second wait.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GalleryLib.Services;
using GalleryApp.Views.DetailPages;
using GalleryApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class GalleriesPage : ContentPage
    {
        GalleriesViewModel ViewModel;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public EditGalleryPage EditGalleryPage { get; set; }

        public GalleriesPage()
        {
            Logger.Info("GalleriesPage constructor called");

            InitializeComponent();

            BindingContext = ViewModel = new GalleriesViewModel();
        }

        /// <summary>
        /// Opens a detail page only when the first selected item is an IAsset; any other selection
        /// type is ignored.
        /// </summary>
        async void OnItemSelected(object sender, SelectionChangedEventArgs args)
        {
            Logger.Info("GalleriesPage.OnItemSelected");

            if (args.CurrentSelection.Count > 0)
            {
                if (!(args.CurrentSelection[0] is IAsset item))
                    return;

                await Navigation.PushAsync(new ImageDetailPage(new ItemDetailViewModel(item)));
                // Clearing the selection fires SelectionChanged again with an empty selection,
                // which the Count check skips, and lets the same item be tapped again.
                GalleriesCollectionView.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, so returning to the page does not reload existing
            // galleries.
            if (ViewModel.Galleries.Count == 0)
                ViewModel.LoadItemsCommand.Execute(null);
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Logger.Info("GalleriesPage.ToolbarItem_Clicked");
            // A new, unsaved Gallery goes through the same edit path as an existing one.
            await ShowEditScreen(new Gallery());
        }

        private async void EditButton_Clicked(object sender, EventArgs e)
        {
            Logger.Info("GalleriesPage.EditButton_Clicked");
            var button = sender as Button;
            var gallery = button.CommandParameter as Gallery;
            await ShowEditScreen(gallery);
        }

        async Task ShowEditScreen(Gallery gallery)
        {
            Logger.Info("GalleriesPage.ShowEditScreen");

            var assets = await App.DataService.GetGalleryAssets(gallery.Id);

            // Each selection id is the contract address, a slash and the asset id, so contract "C"
            // with asset "7" becomes "C/7".
            var vm = new EditGalleryViewModel {
                Gallery = gallery,
                SelectedIds = assets.Select(i => i.AssetContractAddresses + "/" + i.AssetId).ToList()
            };

            EditGalleryPage = new EditGalleryPage(vm);
            // A new page is created on every call, so each handler is attached to its own page
            // instance.
            EditGalleryPage.GallerySaved += EditGalleryPage_GallerySaved;

            await Navigation.PushAsync(EditGalleryPage);
        }

        private async void EditGalleryPage_GallerySaved(object sender, EventArgs e)
        {
            await Refresh();
        }

        async Task Refresh()
        {
            // Waits one second before reloading the galleries.
            await Task.Delay(1000);
            await ViewModel.ExecuteLoadItemsCommand();
        }

        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            Logger.Info("GalleriesPage.DeleteButton_Clicked");

            var result = await DisplayAlert("Galleries", "Delete ths gallery?", "Yes", "No");
            if (result)
            {
                var button = sender as Button;
                var gallery = button.CommandParameter as Gallery;
                // The gallery's asset links are deleted before the gallery itself.
                await App.DataService.DeleteGalleryAssets(gallery.Id);

                await App.DataService.DeleteGalleryAsync(gallery);

                await Refresh();
            }
        }

        private async void GalleriesCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Info("GalleriesPage.GalleriesCollectionView_SelectionChanged");

            if (e.CurrentSelection.Count > 0)
            {
                var gallery = e.CurrentSelection.First() as Gallery;

                var assets = await App.DataService.GetGalleryAssets(gallery.Id);

                var source = new Source();

                foreach (var asset in assets)
                    source.Combos.Add(new ContractTokenCombo() { ContractAddress = asset.AssetContractAddresses, TokenId = asset.AssetId ?? "" });

                var tokens = await App.OpenSeaService.GetAssets(source, -1, OpenSeaService.SortDirection.Descending);

                var vm = new CustomGalleryViewModel
                {
                    Gallery = gallery,
                    Assets = new System.Collections.ObjectModel.ObservableCollection<IAsset>(tokens)
                };

                await Navigation.PushAsync(new CustomGalleryPage(vm));
                GalleriesCollectionView.SelectedItem = null;
            }
        }
    }
}
