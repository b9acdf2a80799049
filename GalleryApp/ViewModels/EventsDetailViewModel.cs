/*
 * Loads the event history of one asset into an observable list, numbering each event from 1 and
 * title-casing its type. The constructor starts a first load, and LoadItemsCommand clears the list
 * and loads again. A failed fetch clears IsBusy, shows an alert and leaves the list as it was.
 */
using Acr.UserDialogs;
using GalleryApp.ViewModels;
using GalleryLib.Models;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class EventsDetailViewModel : BaseViewModel
    {
        public ObservableCollection<Event> Events { get; set; } = new ObservableCollection<Event>();
        public Command LoadItemsCommand { get; set; }

        public EventsDetailViewModel(GalleryLib.Models.Assets.IAsset asset = null)
        {
            Title = "Events";

            // The first load is queued onto the main thread, so Events, which the UI binds to, is
            // filled there.
            System.Threading.Tasks.Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() => GetEventsInBGAsync(asset.AssetContract.Address, asset.TokenId));
            }
            );

            LoadItemsCommand = new Command(() =>
            {
                // IsBusy is set here and cleared by GetEventsInBGAsync on both its success path
                // and its failure path.
                IsBusy = true;
                Events.Clear();
                GetEventsInBGAsync(asset.AssetContract.Address, asset.TokenId);
            });
        }

        protected async void GetEventsInBGAsync(string address, string tokenId)
        {
            EventsResult results;
            try
            {
                results = await App.OpenSeaService.GetEventsAsync(address, tokenId);
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Message = "Trouble getting the events from OpenSea.  Please try again later.",
                    OkText = "OK",
                    Title = "Error"
                });
                return;
            }

            // Numbering restarts at 1 on each load, so after a refresh that returns three events
            // they read 1, 2, 3 again.
            var count = 1;
            foreach (var item in results.Events)
            {
                item.EventNumber = count++;
                // ToTitleCase uses the current culture; for example, "transfer" becomes
                // "Transfer".
                item.EventType = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(item.EventType);
                Events.Add(item);
            }
            IsBusy = false;
        }
    }
}
