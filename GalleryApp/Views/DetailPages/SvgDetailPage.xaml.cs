using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalleryApp.ViewModels;
using NLog;

namespace GalleryApp.Views.DetailPages
{
    /// <summary>
    /// A page tailored for the display of SVG images through the use of a webview.
    /// </summary>
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvgDetailPage : DetailPage
    {
        /// <summary>
        /// The standard logger to be used withing the class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor.  Initializes the page and binding context.
        /// </summary>
        /// <param name="vm">The itemDetailViewmodel to use.</param>
        public SvgDetailPage(ItemDetailViewModel vm)
        {
            Logger.Info("SvgDetailPage constructor called");
            InitializeComponent();
            // The tap handler reads the asset to open in the image viewer from ViewModel, so it
            // must be set before the image can be tapped.
            ViewModel = vm;
            // The XAML bindings resolve against this same view model, so the page shows the asset
            // that a tap opens.
            BindingContext = vm;
        }

        /// <summary>
        /// Called when the image is tapped.  Opens the image viewer for the asset.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        async void TapGestureRecognizer_TappedAsync(object sender, EventArgs e)
            => await Navigation.PushAsync(new ImageViewerPage(new ViewerViewModel(ViewModel.Asset)));
    }
}
