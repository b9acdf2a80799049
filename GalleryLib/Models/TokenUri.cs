/*
 * Maps token metadata JSON with name, description, image and external_url. The image link stays a
 * string, not a Uri.
 */
using Newtonsoft.Json;

namespace GalleryLib.Models
{
    public class TokenUri
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("image")]
        public string ImageUrl { get; set; }
        [JsonProperty("external_url")]
        public string ExternalUrl { get; set; }
        
        
    }
}
