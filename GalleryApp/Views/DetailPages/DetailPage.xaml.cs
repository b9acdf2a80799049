/*
 * Base for asset detail pages. Its button handlers take the asset from ViewModel and either open a
 * sub-page for that asset or open and share the asset's web page. Its image-load handler records
 * the picture's aspect ratio so subclasses can size a header view. Subclasses must set ViewModel
 * and headerItem.
 */
namespace GalleryApp.Views.DetailPages
{
    using GalleryLib;
    using GalleryApp.ViewModels;
    using NLog;
    using System;
    using Xamarin.Forms;

    public partial class DetailPage : ChromecastablePage
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Original image width divided by height; stays 0 until an image has loaded, which
        /// subclasses read as "no ratio yet".
        /// </summary>
        protected double ratio;
        /// <summary>
        /// View whose height a subclass scales to the page width using ratio.
        /// </summary>
        protected View headerItem;

        public DetailPage()
        {
            Logger.Info("DetailPage constructor called");
            InitializeComponent();
        }

        protected async void EventButton_ClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EventsDetailPage(new EventsDetailViewModel(this.ViewModel.Asset)));
        }

        protected async void CollectionButton_ClickedAsync(object sender, EventArgs e)
        {
        }

        protected async void TraitsButton_ClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TraitsPage(new TraitsViewModel(this.ViewModel.Asset)));
        }

        protected void OpenSeaButton_Clicked(object sender, EventArgs e)
        {
            Xamarin.Essentials.Browser.OpenAsync(new Uri("https://opensea.io/assets/" + this.ViewModel.Asset.AssetContract.Address + "/" + this.ViewModel.Asset.TokenId), Xamarin.Essentials.BrowserLaunchMode.External);
        }

        protected async void ZoomButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ImageViewerPage(new ViewerViewModel(this.ViewModel.Asset)));
        }

        protected async void ShareButton_ClickedAsync(object sender, EventArgs e)
        {
            // Built from the asset's contract address and token id, the same form the browser
            // handler opens.
            var webLink = "https://opensea.io/assets/" + this.ViewModel.Asset.AssetContract.Address + "/" + this.ViewModel.Asset.TokenId;

            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest
            {
                Uri = webLink,
                Title = "Share Web Link"
            });
        }

        protected void CachedImage_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            // For a 1200x800 image the ratio becomes 1.5.
            double width = e.ImageInformation.OriginalWidth;
            double height = e.ImageInformation.OriginalHeight;
            this.ratio = width / height;
            // Re-runs size handling at the current page size so a subclass override can resize
            // headerItem now rather than on the next layout pass.
            OnSizeAllocated(this.Width, this.Height);
        }
    }
}
