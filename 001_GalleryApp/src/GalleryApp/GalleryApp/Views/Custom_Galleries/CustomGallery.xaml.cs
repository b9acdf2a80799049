using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Plugin.MtAdmob;
using GalleryLib.Service;
using GalleryApp.ViewModels;
using GalleryLib.Models;
using NLog;
using GalleryApp.Views;
using GalleryApp.Models;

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


            Analytics.TrackEvent("Custom Gallery Viewed");
        }

       
    }

        
    


}
