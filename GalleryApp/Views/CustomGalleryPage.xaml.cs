/*
 * Builds a Xamarin.Forms page bound to the view model passed in, logging its creation and sending
 * an analytics event each time it is constructed.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using GalleryLib.Services;
using GalleryApp.ViewModels;
using GalleryLib.Models;
using NLog;
using GalleryApp.Views;

namespace GalleryApp.Views
{
    public partial class CustomGalleryPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CustomGalleryPage(CustomGalleryViewModel vm)
        {

            Logger.Info($"CustomGalleryPage constructor called");
            InitializeComponent();

            BindingContext = vm;


            // This runs in the constructor, so the event counts page instances, not each time the
            // page appears.
            Analytics.TrackEvent("Custom Gallery Viewed");
        }

       
    }

        
    


}
