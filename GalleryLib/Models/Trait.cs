/*
 * One asset trait read from JSON. Value binds to "value" through Newtonsoft's case-insensitive
 * name matching.
 */
using Newtonsoft.Json;

namespace GalleryLib.Models
{
    public class Trait
    {
        #region model properties

        [JsonProperty("trait_type")]
        public string TraitType { get; set; }
        [JsonProperty("display_type")]
        public string DisplayType { get; set; }
        public string Value { get; set; }
        #endregion
    }
    
}
