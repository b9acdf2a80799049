/*
 * Lists an asset's traits under the asset's name, ordered by trait type.
 */
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using System.Collections.ObjectModel;

namespace GalleryApp.ViewModels
{
    public class TraitsViewModel : BaseViewModel
    {
        public string AssetName { get; set; }
        public ObservableCollection<Trait> Traits { get; set; } = new ObservableCollection<Trait>();

        public TraitsViewModel(IAsset asset = null)
        {
            AssetName = asset.Name;
            Title = "Traits";

            // Sort reorders asset.Traits in place, so the asset keeps the sorted order. CompareTo
            // is a culture-sensitive string comparison.
            asset.Traits.Sort((x, y) => x.TraitType.CompareTo(y.TraitType));

            foreach (var item in asset.Traits)
            {
                Traits.Add(item);
            }
        }
    }
}
