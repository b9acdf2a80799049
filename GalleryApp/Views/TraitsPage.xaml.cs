/*
 * Builds the page from its XAML layout and binds it to the traits view model it is given, which
 * the XAML bindings then read.
 */
using GalleryApp.ViewModels;
using NLog;
using System.ComponentModel;
using Xamarin.Forms;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class TraitsPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public TraitsPage(TraitsViewModel viewModel)
        {
            Logger.Info("TraitsPage constructor called");

            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
