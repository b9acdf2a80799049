/*
 * Shows an image asset whose picture is the page header, scaled to the page width by the ratio the
 * base class records; tapping it opens a full viewer for the same asset.
 */
using GalleryApp.ViewModels;
using GalleryLib;
using NLog;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static NLog.LayoutRenderers.Wrappers.ReplaceLayoutRendererWrapper;

namespace GalleryApp.Views.DetailPages
{
    [DesignTimeVisible(false)]
    public partial class ImageDetailPage : DetailPage
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public ImageDetailPage(ItemDetailViewModel vm)
        {
            Logger.Info("ImageDetailPage constructor called");
            InitializeComponent();
            // One view model serves both the bindings and the base handlers that read
            // ViewModel.Asset.
            BindingContext = ViewModel = vm;
            // Makes the image the view that the size override resizes.
            headerItem = image;
        }

        private async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ImageViewerPage(new ViewerViewModel(this.ViewModel.Asset)));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Waits until the page has a width and an image ratio exists, which also avoids
            // dividing by zero.
            if(this.Width > 0 && this.ratio != 0)
            {
                // A page width of 360 with ratio 1.5 gives a header 240 high.
                this.headerItem.HeightRequest = this.Width / this.ratio;
                this.scrollView.ForceLayout();
            }
        }
    }
}
