/*
 * Finds Chromecast receivers on the network, enables a toolbar command once any are found, and
 * casts the current asset to a chosen receiver. Shared state lives on static App members: Devices
 * holds the last scan, while UriToLoad and ChromecastReceiver record the last cast. The nested
 * command gates CanExecute on a flag that LookForCastReceivers flips, and it forwards execution to
 * an ItemDetailViewModel that must be assigned beforehand.
 */
using System;
using System.Threading.Tasks;
using GalleryLib.Models.Assets;
using GoogleCast;
using System.Windows;
using GoogleCast.Channels;
using GoogleCast.Models.Media;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using Microsoft.AppCenter.Analytics;

namespace GalleryApp.ViewModels
{
    public class ChromecastableViewModel : BaseViewModel
    {
        public IAsset Asset { get; set; }

        public event EventHandler ShowOutputScreen;

        public ICommand ChromeCastCommand { get; private set; } = new ChromecastToolbarCommand();

        public ChromecastableViewModel()
        {
            App.Devices.Clear(); //Since chromecasts typically need to be reupdated on every scan, we'll just clear this every item detail
        }


        public async Task LookForCastReceivers()
        {
            System.Console.WriteLine("Started locating chromecasts!");
            var locator = new DeviceLocator();
            // Replaces App.Devices with a new collection rather than filling the one cleared in
            // the constructor, so anything still holding the old instance does not see the found
            // receivers.
            App.Devices = new ObservableCollection<IReceiver>(await locator.FindReceiversAsync());
            // ToggleToolbar flips the flag rather than setting it, so a second scan that finds
            // receivers turns casting off again.
            if (App.Devices.Count == 0)
            {
                System.Console.WriteLine("No chromecasts found");
            }
            else
                (ChromeCastCommand as ChromecastToolbarCommand).ToggleToolbar();

        }

        /// <summary>
        /// A null receiver does nothing. Otherwise the steps run in order: connect, launch the
        /// media receiver app, then load the asset's original image URL with its MIME type through
        /// that channel.
        /// </summary>
        public async Task OutputScreenSelected(GoogleCast.Receiver chosen)
        {
            if (chosen != null)
            {
                App.UriToLoad = this.Asset.ImageUrl;
                App.ChromecastReceiver = chosen;
                var sender = new Sender();
                await sender.ConnectAsync(App.ChromecastReceiver);
                var media = sender.GetChannel<IMediaChannel>();
                await sender.LaunchAsync(media);

                var status = await media.LoadAsync(new MediaInformation()
                {
                    ContentId = this.Asset.ImageOriginalUrl.AbsoluteUri,
                    ContentType = this.Asset.MimeType
                });
                Analytics.TrackEvent("Chromecasting Something");
            }
        }

        protected virtual void OnShowOutputsScreen()
        {
            System.EventHandler handler = this.ShowOutputScreen;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        public class ChromecastToolbarCommand : ICommand
        {

            public void ToggleToolbar()
            {
                this.CastingEnabled = !this.CastingEnabled;
            }

            private bool castingEnabled = false;
            public bool CastingEnabled
            {
                get
                {

                    return castingEnabled;
                }
                // Raises CanExecuteChanged on the main thread on every assignment, even when the
                // value is unchanged, so bound controls re-query CanExecute on the UI thread.
                set
                {
                    castingEnabled = value;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
                    });

                }
            }

            public ItemDetailViewModel ViewModel { get; set; }
            public event EventHandler CanExecuteChanged;


            bool ICommand.CanExecute(object parameter)
            {
                return this.CastingEnabled;
            }

            /// <summary>
            /// ViewModel must be set before the command runs. Because this is async void,
            /// exceptions from ClickedAsync are not returned to the caller.
            /// </summary>
            async void ICommand.Execute(object parameter)
            {
                await this.ViewModel.ClickedAsync();
            }
        }
    }


}
