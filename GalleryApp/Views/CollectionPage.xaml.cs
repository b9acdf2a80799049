/*
 * A Xamarin.Forms page that lists assets through a pageable view model, loads them on construction
 * and reloads whenever SettingsPage sends a "Refresh" message. On appearing it shows a one-time
 * notice, tracked by a stored preference. Selecting an item pushes a detail page, and a button
 * opens the user info page modally.
 */
using GalleryApp.ViewModels;
using GalleryLib.Models.Assets;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class CollectionPage : ContentPage
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        PageableViewModel ViewModel;

        public CollectionPage()
        {
            Logger.Info("CollectionPage constructor called");
            InitializeComponent();

            // The view model is also kept in a field so the refresh handler can reuse it.
            BindingContext = ViewModel = new PageableViewModel(null);
            ViewModel.LoadItemsCommand.Execute(null);

            MessagingCenter.Subscribe<SettingsPage>(this, "Refresh", (sender) =>
            {
                ViewModel.ExecuteLoadItemsCommand();
            });
        }

        
        protected override void OnAppearing()
        {
            // The key defaults to false, so the notice shows on first appearance; the alert is not
            // awaited, so the flag is stored before the dialog closes.
            if (!Preferences.Get("InitialWarningShown", false))
            {
                Acr.UserDialogs.UserDialogs.Instance.AlertAsync("OpenSeaGallery is in no way associated with OpenSea.io or Metamask.  We simply use the data they provide. We cannot offer support on anything that happens outside the app.", "Information");
                Preferences.Set("InitialWarningShown", true);
            }
        }
        private async void OnItemSelected(object sender, SelectionChangedEventArgs args)
        {
            Logger.Info("CollectionPage.OnItemSelected");
            // Clearing the selection below raises this handler again with nothing selected, which
            // this check skips; clearing lets the same item be tapped again.
            if (args.CurrentSelection.Count > 0)
            {
                Page detailPage = DetailPageFactory.GetPageForAsset(args.CurrentSelection[0] as IAsset);

                await Navigation.PushAsync(detailPage);
                AssetsCollectionView.SelectedItem = null;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Wrapping in a NavigationPage gives the modal page its own navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(AppShell.UserInfoPage));
        }
    }
}
