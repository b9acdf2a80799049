/*
 * Builds the page from its XAML layout and binds it to the viewer view model passed in, so the
 * XAML bindings read from that model.
 */
using GalleryApp.ViewModels;
using NLog;
using System.ComponentModel;
using Xamarin.Forms;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class VideoViewerPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public VideoViewerPage(ViewerViewModel viewModel)
        {
            Logger.Info("VideoViewerPage constructor called");

            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
