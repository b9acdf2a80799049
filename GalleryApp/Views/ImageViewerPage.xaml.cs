/*
 * Builds the page from its XAML layout and binds it to the viewer view model passed in, so the
 * XAML bindings resolve against that model.
 */
using GalleryApp.ViewModels;
using NLog;
using System.ComponentModel;
using Xamarin.Forms;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class ImageViewerPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ImageViewerPage(ViewerViewModel viewModel)
        {
            Logger.Info("ImageViewerPage constructor called");

            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
