/*
 * Shows an audio item's details. The constructor binds the view model and uses the image as the
 * header, each size change rescales that header, and the audio button opens a viewer page for the
 * item's asset.
 */
using System;
using GalleryApp.ViewModels;
using GalleryApp.Views.DetailPages;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views.DetailPages
{
    [XamlFilePath("Views/DetailPages/AudioDetailPage.xaml")]
    public partial class AudioDetailPage : DetailPage
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		public AudioDetailPage(ItemDetailViewModel vm)
        {
            Logger.Info("AudioDetailPage constructor called");
            InitializeComponent();

            ViewModel = vm;
            BindingContext = vm;
            headerItem = image;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Waits until the page has a width and ratio is nonzero, which also keeps the division
            // below from dividing by zero; for example, Width 360 and ratio 1.5 give a header
            // height of 240.
            if (Width > 0 && ratio != 0)
            {
                headerItem.HeightRequest = Width / ratio;
                scrollView.ForceLayout();
            }
        }

        protected async void audioButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AudioViewerPage(new ViewerViewModel(ViewModel.Asset)));
        }
    }
}
