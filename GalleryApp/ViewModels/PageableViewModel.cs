/*
 * Shows the assets of one Source one page at a time. GetPageOfAssets fetches the page at
 * PageNumber from App.OpenSeaService, replaces Assets with it, and refreshes the enabled state of
 * the previous and next commands. It then raises PageLoaded. HTTP errors and other errors become
 * alerts instead. Next and Prev change PageNumber and then load. Refresh clears the service cache
 * for the source's key before it loads. A null source falls back to App.MySource.
 */
using Acr.UserDialogs;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GalleryLib.Services;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class PageableViewModel : BaseViewModel
    {
        public ObservableCollection<BaseAsset> Assets { get; set; } = new ObservableCollection<BaseAsset>();
        public Source Source { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command RefreshItemsCommand { get; set; }
        public Command CopyKeyCommand { get; set; }
        public Command MetaMaskCommand { get; set; }

        public Command WebBrowserCommand { get; set; }

        public Command PrevCommand { get; set; }
        public Command NextCommand { get; set; }

        /// <summary>
        /// Backing field for the zero-based page index that is passed to GetAssets.
        /// </summary>
        private int pageNumber;
        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                // Raising both derived flags here keeps bound controls in step with the page
                // index. The commands' CanExecute is re-queried only in GetPageOfAssets.
                SetProperty(ref pageNumber, value);
                OnPropertyChanged("IsNextEnabled");
                OnPropertyChanged("IsPrevEnabled");
            }
        }


        /// <summary>
        /// A full page suggests more may follow. If ItemsPerPage were 20, a page of 20 assets would
        /// enable Next and a page of 7 would disable it.
        /// </summary>
        public bool IsNextEnabled { get => Assets.Count == OpenSeaService.ItemsPerPage; }
        /// <summary>
        /// Prev is off only on the first page, index 0.
        /// </summary>
        public bool IsPrevEnabled { get => PageNumber > 0; }

        /// <summary>
        /// Raised after each successful page load. SelectableViewModel subscribes to it to restore
        /// selections on the new page.
        /// </summary>
        public event EventHandler PageLoaded;

        protected virtual void OnPageLoaded(EventArgs e)
        {
            PageLoaded?.Invoke(this, e);
        }

        public PageableViewModel(Source source = null)
        {

            if (source == null)
            {
                source = App.MySource;
            }

            Source = source;


            Title = Source.Name;

            RefreshItemsCommand = new Command(async () =>
            {
                IsBusy = true;
                // Clearing the cache for this key makes the load that follows fetch fresh data
                // instead of a stored page.
                App.OpenSeaService.ClearCache(source.EthKey);
                await ExecuteLoadItemsCommand();
                IsBusy = false;
            }
            );

            LoadItemsCommand = new Command(async () =>
            {
                await ExecuteLoadItemsCommand();
            }
            );

            CopyKeyCommand = new Command(async () =>
            {
                // A null key is copied as an empty string.
                await Xamarin.Essentials.Clipboard.SetTextAsync(Source.EthKey ?? "");
            }
                );

            WebBrowserCommand = new Command(() =>
            {
                App.OpenExternalWebSite(Source);
            }
                );

            // Opens the same external site as WebBrowserCommand.
            MetaMaskCommand = new Command(() =>
            {
                App.OpenExternalWebSite(Source);
            }
                );

            // The second lambda is the CanExecute check. It is re-evaluated only when
            // ChangeCanExecute is called after a load.
            PrevCommand = new Command(async () =>
            {
                await PrevButton_ClickedAsync();
            }, () => { return IsPrevEnabled; });

            NextCommand = new Command(async () =>
            {
                await NextButton_ClickedAsync();
            }, () =>
            {
                return IsNextEnabled;
            });

        }

        public async Task ExecuteLoadItemsCommand()
        {
            await GetPageOfAssets();
        }

        public async Task GetPageOfAssets()
        {
            try
            {
                if (Device.RuntimePlatform == "iOS")
                    await Task.Delay(250);
                UserDialogs.Instance.ShowLoading("Loading");
                var pageOfAssets = await App.OpenSeaService.GetAssets(Source, PageNumber);

                // Assets is cleared only after the fetch returns, so a fetch that throws leaves
                // the previous page on screen.
                Assets.Clear();
                foreach (var item in pageOfAssets)
                {
                    // Each item is cast to BaseAsset, the element type of Assets.
                    Assets.Add((BaseAsset)item);
                }
                // Assets.Count has just changed, so the Next flag and both commands' CanExecute
                // must be queried again.
                OnPropertyChanged("IsNextEnabled");
                OnPropertyChanged("IsPrevEnabled");
                PrevCommand.ChangeCanExecute();
                NextCommand.ChangeCanExecute();



                // This is reached only on success; both catch blocks skip it.
                OnPageLoaded(EventArgs.Empty);
            }
            catch (HttpRequestException hEx)
            {
                string msg = "";
                // An HTTP error whose message contains "401" is reported as a problem at the
                // service. Any other HTTP failure is reported as lost connectivity.
                if (hEx.Message.Contains("401"))
                    msg = "Trouble contacting OpenSea to get data.  Please report this to support and try again later.";
                else
                    msg = "Internet not available.  Please reconnect and try again later.";

                AlertConfig errorDialog = new AlertConfig
                {
                    Message = msg,
                    OkText = "OK",
                    Title = "Error"
                };
                UserDialogs.Instance.Alert(errorDialog);


            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Message = "Trouble reading the data from OpenSea.  Please report this to support and try again later.",
                    OkText = "OK",
                    Title = "Error"
                });
            }
            finally
            {
                // The loading dialog is hidden whether the load succeeded or failed.
                UserDialogs.Instance.HideLoading();
            }
        }

        public async Task NextButton_ClickedAsync()
        {
            // The index changes before the load, so GetPageOfAssets requests the new page.
            PageNumber++;
            await GetPageOfAssets();
        }

        public async Task PrevButton_ClickedAsync()
        {
            PageNumber--;
            await GetPageOfAssets();
        }

    }
}
