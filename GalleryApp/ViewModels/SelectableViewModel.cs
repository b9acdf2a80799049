/*
 * Adds selection across pages to the pageable asset list. Selections are kept in SelectedIds as
 * "address/tokenId" strings, which survive page changes. After each page load, the assets on that
 * page whose ids are stored are put back into SelectedAssets. ToggleSelectionFor replaces the
 * stored ids for the visible page with those of the current selection.
 */
using Acr.UserDialogs;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GalleryLib.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class SelectableViewModel : PageableViewModel
    {
        public ObservableCollection<object> SelectedAssets { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Each id joins the contract address and the token id with "/".
        /// </summary>
        public List<string> SelectedIds = new List<string>();

        public SelectableViewModel() : base()
        {
            this.PageLoaded += SelectableViewModel_PageLoaded;
        }

        private void SelectableViewModel_PageLoaded(object sender, EventArgs e)
        {
            var visibleIds = GetSelectedAndVisibleIds();

            // Only assets on the current page are added, and ids from other pages stay untouched
            // in SelectedIds.
            foreach (var a in Assets.Where((a) => visibleIds.Contains(a.AssetContract.Address + "/" + a.TokenId)).ToList())
            {
                SelectedAssets.Add(a);
            }
        }

        internal void ToggleSelectionFor(IReadOnlyList<object> currentSelection)
        {
            var visibleIds = GetSelectedAndVisibleIds();

            // The visible page's ids are dropped first, so an asset deselected here is removed
            // while ids from other pages stay. With stored {A, B, X}, page A and B, and selection
            // {B}: removal leaves {X}, then the loop gives {X, B}.
            SelectedIds.RemoveAll((i) => visibleIds.Contains(i));

            foreach (var asset in currentSelection)
            {
                var id = (asset as BaseAsset).AssetContract.Address + "/" + (asset as BaseAsset).TokenId;

                // The Contains check keeps each id listed only once.
                if (!SelectedIds.Contains(id))
                    SelectedIds.Add(id);
            }

        }

        private List<string> GetSelectedAndVisibleIds()
        {
            // Returns the ids of the current page's assets that are also in SelectedIds.
            return Assets.Select((a) => a.AssetContract.Address + "/" + a.TokenId).ToList().Where((a) => SelectedIds.Contains(a)).ToList();
        }
    }
}
