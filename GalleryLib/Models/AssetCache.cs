/*
 * Holds single assets in memory under string keys, with lookup, insert, and removal of every key
 * that contains a given substring.
 */
using GalleryLib.Models.Assets;
using System.Collections.Generic;

namespace GalleryLib.Models
{
    internal class AssetCache
    {
        private Dictionary<string, IAsset> Data = new Dictionary<string, IAsset>();

        internal IAsset GetCachedDataFor(string cacheKey)
        {
            IAsset results = null;
            Data.TryGetValue(cacheKey, out results);
            // A miss returns null.
            return results;
        }

        internal bool ContainsKey(string cacheKey)
        {
            return Data.ContainsKey(cacheKey);
        }

        internal void Add(string cacheKey, IAsset value)
        {
            // Dictionary.Add throws ArgumentException for a key that is already present, so
            // callers check ContainsKey first.
            Data.Add(cacheKey, value);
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
