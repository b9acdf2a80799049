/*
 * Exposes the user's key from App.MySource, the app version and build from VersionTracking, and a
 * DebugMode flag that is always false.
 */
using System;
using Xamarin.Essentials;

namespace GalleryApp.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public string UserAddress { get; set; }

        public string Version { get => VersionTracking.CurrentVersion; }

        public string Build { get => VersionTracking.CurrentBuild; }

        public bool DebugMode { get => false; }
        public SettingsViewModel()
        {
            Title = "User Settings";
            // Read once at construction, so later changes to App.MySource do not show here.
            UserAddress = App.MySource.EthKey;
        }
    }
}
