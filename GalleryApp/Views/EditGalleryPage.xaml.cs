/*
 * Code-behind for a page that edits a gallery's name, background colour and asset selection
 * through a bound view model. Assets load on first appearance and are paged by changing the view
 * model's page number and refetching. Every selection change is forwarded to the view model.
 * Saving checks the name and the selection count, stores the gallery and then its selected assets
 * through the app's data service, raises GallerySaved and leaves the page.
 */
using System;
using System.Linq;
using Amporis.Xamarin.Forms.ColorPicker;
using GalleryApp.ViewModels;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditGalleryPage : ContentPage
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public EditGalleryViewModel ViewModel { get; set; }
        public ColorDialogSettings ColorSettings { get; set; } = new ColorDialogSettings();

        public event EventHandler GallerySaved;

        protected virtual void OnGallerySaved(EventArgs e)
        {
            GallerySaved?.Invoke(this, e);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading only when the collection is empty means the page can appear again without
            // refetching assets it already holds.
            if (ViewModel.Assets.Count == 0)
            {
                ViewModel.LoadItemsCommand.Execute(null);
            }
        }

        public EditGalleryPage(EditGalleryViewModel vm)
        {
            Logger.Info("EditGalleryPage constructor called");
            InitializeComponent();

            ColorSettings.SliderWidth = 200;
            ColorSettings.EditAlfa = false;
            // ViewModel is set here, before OnAppearing runs, because OnAppearing reads
            // ViewModel.Assets without a null check.
            BindingContext = ViewModel = vm;

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Custom Gallery Edited");
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text))
            {
                await DisplayAlert("Error", "Name cannot be empty", "Ok");
            } else if (ViewModel.SelectedIds.Count == 0)
            {
                await DisplayAlert("Error", "Select at least one asset", "Ok");
            }
            else
            {
                Logger.Info("SaveButton_Clicked");
                Logger.Info(String.Format("initial id={0} and # assets={1}.", ViewModel.Gallery.Id, AssetsCollectionView.SelectedItems.Count));

                // The gallery is stored before its assets, and the log lines on either side record
                // its Id before and after this save.
                await App.DataService.SaveGallery(ViewModel.Gallery);

                Logger.Info(String.Format("id after gallery save={0} and # assets={1}.", ViewModel.Gallery.Id, AssetsCollectionView.SelectedItems.Count));

                // ToList copies the collection view's current selection into a list for the data
                // service.
                int numInserted = await App.DataService.SaveGalleryAssets(ViewModel.Gallery, AssetsCollectionView.SelectedItems.ToList());

                Logger.Info(String.Format("{0} assets saved", numInserted));

                // The event fires before PopAsync, while this page is still on the navigation
                // stack.
                OnGallerySaved(EventArgs.Empty);
                await Navigation.PopAsync();
            }
        }


        private async void BackColourButton_Clicked(object sender, EventArgs e)
        {
            // The dialog opens on gMain with the gallery's current colour, and alpha editing is
            // turned off in the constructor.
            var colour = await ColorPickerDialog.Show(gMain, "Background Color", ViewModel.Gallery.BackgroundColor, ColorSettings);

            ViewModel.Gallery.BackgroundColor = colour;
            BackBox.BackgroundColor = colour;


        }

        private async void NextButton_ClickedAsync(object sender, EventArgs e)
        {
            ViewModel.PageNumber++;
            await ViewModel.GetPageOfAssets();
        }

        private async void PrevButton_ClickedAsync(object sender, EventArgs e)
        {
            ViewModel.PageNumber--;
            await ViewModel.GetPageOfAssets();
        }

        private void AssetsCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The whole current selection is passed, not just the items that changed.
            if(ViewModel != null)
                ViewModel.ToggleSelectionFor(e.CurrentSelection);
        }
    }
}
