/*
 * Keeps lists of assets in memory under string keys so that a repeated page query can skip the
 * network. Entries are removed by substring match on the key, so one owner key clears every page
 * and sort order stored for it.
 */
using GalleryLib.Models.Assets;
using System.Collections.Generic;

namespace GalleryLib.Models
{
    internal class AssetArrayCache
    {
        private Dictionary<string, List<IAsset>> Data = new Dictionary<string, List<IAsset>>();

        internal List<IAsset> GetCachedDataFor(string cacheKey)
        {
            List<IAsset> results = new List<IAsset>();
            // TryGetValue sets results to null when the key is absent, so a miss returns null and
            // not the empty list made above.
            Data.TryGetValue(cacheKey, out results);
            return results;
        }

        internal bool ContainsKey(string cacheKey)
        {
            return Data.ContainsKey(cacheKey);
        }

        internal void Add(string cacheKey, List<IAsset> value)
        {
            // The indexer replaces any list already stored under the same key instead of throwing.
            Data[cacheKey] = value;
        }

        internal void Clear(string ethKey)
        {
            var removeitems = new List<string>();
            foreach (var item in Data.Keys)
            {
                if (item.Contains(ethKey))
                    removeitems.Add(item);
            }
            foreach (var item in removeitems)
            {
                Data.Remove(item);
            }
        }
    }
}
