/*
 * Builds the page from its XAML layout and binds it to the viewer view model it is given, so the
 * XAML bindings read from that model.
 */
using GalleryApp.ViewModels;
using NLog;
using System.ComponentModel;
using Xamarin.Forms;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class AudioViewerPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public AudioViewerPage(ViewerViewModel viewModel)
        {
            Logger.Info("AudioViewerPage constructor called");

            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
