/*
 * Lists a view model's assets, pushes a detail page for the tapped asset, and loads assets when
 * the page appears with none.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;
using GalleryApp.ViewModels;
using GalleryLib.Models.Assets;
using Microsoft.AppCenter.Analytics;
using NLog;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class SourcePage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private PageableViewModel ViewModel;

        public SourcePage(PageableViewModel vm)
        {
            Logger.Info("SourcePage constructor called");

            InitializeComponent();

            // The same instance is kept in a field so OnAppearing can read its assets and run its
            // load command.
            BindingContext = ViewModel = vm;

            Analytics.TrackEvent("Source Viewed - " + vm.Title);
        }

        async void OnItemSelected(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection.Count > 0)
            {
                if (args.CurrentSelection[0] is IAsset asset)
                {
                    var page = DetailPageFactory.GetPageForAsset(asset);
                    await Navigation.PushAsync(page);
                    // Clearing the selection lets the same item be tapped again; the resulting
                    // empty-selection event fails the count check above.
                    AssetsCollectionView.SelectedItem = null;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading only when empty keeps a return from a detail page from reloading.
            if (ViewModel.Assets.Count == 0)
                ViewModel.LoadItemsCommand.Execute(null);
        }
    }
}
