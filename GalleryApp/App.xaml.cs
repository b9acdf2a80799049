/*
 * Sets up the application at startup. It configures NLog logging, loads the XAML component and
 * turns on an experimental theme flag. It then restores the saved user address into the app's own
 * collection source, shows the shell page and applies a light or dark resource theme, applying it
 * again whenever the system theme changes. Static members hold state shared across pages, such as
 * the OpenSea service, cast receivers and a data service backed by a local database file. Static
 * helpers check storage write permission and open external sites after a confirmation dialog.
 */
using NLog;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Diagnostics;
using Xamarin.Essentials;
using Acr.UserDialogs;
using GoogleCast;
using System.IO;
using GalleryLib.Services;
using GalleryLib.Models;
using GalleryApp.Styles;

namespace GalleryApp
{
    public partial class App : Application
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static string TestAdvertisingId { get; set; } = "ca-app-pub-3940256099942544/6300978111";
        public static string iOSAdvertisingId { get; set; } = "YOUR_IOS_AD_UNIT_ID";
        public static string AndroidAdvertisingId { get; set; } = "YOUR_ANDROID_AD_UNIT_ID";

        public static bool UseTestAds = false;

        protected static DataService dataService;

        public static Uri UriToLoad { get; set; }
        public static Receiver ChromecastReceiver { get; set; }
        public static OpenSeaService OpenSeaService { get; set; } = new OpenSeaService();
        public static Source MySource { get; set; } = new Source() { Name = "My Collection" };

        public static string OpenSeaApiKey { get; } = "YOUR_OPENSEA_API_KEY";
        
        /// <summary>
        /// Being observable, this collection notifies any bound UI when receivers are added or
        /// removed.
        /// </summary>
        public static ObservableCollection<IReceiver> Devices { get; set; } = new ObservableCollection<IReceiver>();

        public App()
        {
            // Logging is configured first so that the later startup steps, including the final
            // startup message, reach the configured targets.
            InitializeLogging();
            InitializeComponent();

            Device.SetFlags(new[] { "AppTheme_Experimental" });

            // An empty string is stored when no address has been saved yet.
            App.MySource.EthKey = Preferences.Get("UserAddress", "");

            MainPage = new AppShell();

            

            VersionTracking.Track();

            // The theme is applied once for the current setting here, and the handler below
            // applies it again on every system theme change.
            SetTheme(Current.RequestedTheme);

            Xamarin.Forms.Application.Current.RequestedThemeChanged += (s, a) =>
            {
                SetTheme(a.RequestedTheme);
            };

            
            Logger.Info("App Started Up");
        }



 
        /// <summary>
        /// Info and above go to the console, while Debug and above go to file.txt, so Debug
        /// messages appear only in the file.
        /// </summary>
        void InitializeLogging()
        {
            var config = new NLog.Config.LoggingConfiguration();

            // Targets where to log to: File and Console
            var logfile = new NLog.Targets.FileTarget("logfile") { FileName = "file.txt" };
            var logconsole = new NLog.Targets.ConsoleTarget("logconsole");

            // Rules for mapping loggers to targets            
            config.AddRule(LogLevel.Info, LogLevel.Fatal, logconsole);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile);

            // Apply config           
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Each call adds the shared global dictionary followed by a dark or light dictionary.
        /// Unspecified falls back to the light theme, and any other value adds nothing.
        /// </summary>
        void SetTheme(OSAppTheme appTheme)
        {
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            var globalTheme = new GlobalTheme();
            switch (appTheme)
            {
                case OSAppTheme.Dark:             
                    mergedDictionaries.Add(globalTheme);
                    mergedDictionaries.Add(new DarkTheme());
                    break;

                case OSAppTheme.Light:
                    mergedDictionaries.Add(globalTheme);
                    mergedDictionaries.Add(new LightTheme());
                    break;

                case OSAppTheme.Unspecified:
                    mergedDictionaries.Add(globalTheme);
                    mergedDictionaries.Add(new LightTheme());
                    break;
                default:
                    break;

            }
        }

       
        /// <summary>
        /// The service is created on the first read and reused afterwards. Its database file is
        /// Galleries.db3 inside the LocalApplicationData folder.
        /// </summary>
        public static DataService DataService
        {
            get
            {
                if (dataService == null)
                {
                    dataService = new DataService(Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Galleries.db3"));
                }

                return dataService;
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// The permission is requested only when the check does not return Granted. In that case
        /// the request's result is returned, which may still be a refusal.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();

            return status;
        }

        

        /// <summary>
        /// The method is async void, so callers cannot await it or observe its exceptions. A W3
        /// site opens its address behind the MetaMask dapp link prefix, and any other site opens as
        /// https followed by its address.
        /// </summary>
        public static async void OpenExternalWebSite(Source dapp)
        {
            var dialogResult = await UserDialogs.Instance.ConfirmAsync("You are now leaving OpenSeaGallery.  We are not responsible for anything you do on these other sites. Do you wish to continue?",
                "Information");

            if (dialogResult == true)
            {
                if(dapp.IsW3WebSite)
                    await Browser.OpenAsync("https://metamask.app.link/dapp/" + dapp.DappAddress);
                else
                    await Browser.OpenAsync("https://" + dapp.DappAddress);
            }
            // The flag is set whether the user confirmed or cancelled the dialog.
            Preferences.Set("MetamaskWarningShown", true);




        }
    }
}
