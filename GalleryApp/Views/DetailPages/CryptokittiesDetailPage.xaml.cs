/*
 * Shows one asset's details from its view model, opens a full-screen viewer on tap or the token's
 * web page in the external browser, and sizes the header image to the page width whenever layout
 * assigns a size.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using NLog;
using GalleryLib;
using GalleryApp.ViewModels;
using Microsoft.AppCenter.Analytics;
using Acr.UserDialogs;

namespace GalleryApp.Views.DetailPages
{
    [DesignTimeVisible(false)]
    public partial class CryptokittiesDetailPage : DetailPage
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public CryptokittiesDetailPage(ItemDetailViewModel vm)
        {
            Logger.Info("ImageDetailPage constructor called");
            InitializeComponent();

            ViewModel = vm;

            BindingContext = vm;
            // The header is this image, so OnSizeAllocated resizes it.
            this.headerItem = image;
        }

        /// <summary>
        /// Each tap pushes a new viewer page built from the same asset.
        /// </summary>
        async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e) =>
            await Navigation.PushAsync(new ImageViewerPage(new ViewerViewModel(ViewModel.Asset)));

        protected void CryptokittiesButton_Clicked(object sender, EventArgs e)
        {
            // The token id becomes the last path segment, and the page opens outside the app.
            Browser.OpenAsync(new Uri("https://www.cryptokitties.co/kitty/" + ViewModel.Asset.TokenId), BrowserLaunchMode.External);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips layout passes where the width is not yet known.
            if(Width > 0)
            {
                // A zero ratio would divide by zero, so the height is left unchanged; for example,
                // width 360 and ratio 1.5 give a height of 240.
                if(ratio != 0)
                {
                    headerItem.HeightRequest = Width / ratio;

                    // Must call ForceLayout because image size doesn't change.  Therefore scrollview doesn't detect it and will not layout things properly.
                    scrollView.ForceLayout();
                }
            }
        }
    }
}
