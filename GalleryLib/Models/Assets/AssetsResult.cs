/*
 * Wraps a JSON response whose "assets" array is read into a list of BaseAsset objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalleryLib.Models.Assets
{       
    public class AssetsResult
    {
        public AssetsResult() { }
        [JsonProperty("assets")]
        public List<BaseAsset> Assets { get; set; } = new List<BaseAsset>();
    }
}
