/*
 * Code-behind for a Xamarin.Forms page that logs its creation, loads its XAML layout, binds it to
 * the supplied view model and records an analytics event.
 */
using GalleryApp.ViewModels;
using Microsoft.AppCenter.Analytics;
using NLog;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleryApp.Views
{
    [DesignTimeVisible(false)]
    public partial class EventsDetailPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public EventsDetailPage(EventsDetailViewModel viewModel)
        {
            Logger.Info("EventDetailsPage constructor called");

            InitializeComponent();

            BindingContext = viewModel;

            // Runs once per page instance, not on every appearance.
            Analytics.TrackEvent("Events Viewed");
        }
    }
}
