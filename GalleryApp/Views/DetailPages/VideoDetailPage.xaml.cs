/*
 * Detail page for a video asset that binds to an ItemDetailViewModel, sizes its header image to
 * the page width, and opens a viewer page for the same asset when the video button is clicked.
 */
using FFImageLoading.Forms;
using GalleryApp.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

using GalleryLib.Models.Assets;
using Xamarin.Forms.Xaml;
using NLog;

namespace GalleryApp.Views.DetailPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoDetailPage : DetailPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public VideoDetailPage(ItemDetailViewModel vm)
        {
            Logger.Info("VideoDetailPage constructor called");
            InitializeComponent();
            this.ViewModel = vm;
            this.BindingContext = vm;
            this.headerItem = image;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Keeps the image at a fixed aspect: for a Width of 360 and a ratio of 1.5, the image
            // becomes 240 tall. A zero ratio is skipped to avoid dividing by zero, and ForceLayout
            // makes the scroll view pick up the new height.
            if (Width > 0 && ratio != 0.0)
            {
                this.image.HeightRequest = Width / ratio;
                this.scrollView.ForceLayout();
            }

        }

        protected async void videoButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VideoViewerPage(new ViewerViewModel(this.ViewModel.Asset)));
        }
    }
}
