using Newtonsoft.Json;

namespace GalleryLib.Models
{
    /// <summary>
    /// Only name and slug are read, and other JSON fields are ignored by default.
    /// </summary>
    public class Collection
    {
        /// <summary>
        /// The collection's name, as set by its collection owner.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// The slug of the collection is a text formatted unique identifier for the collection (no spaces, tabs, etc). It's not the same as the name, but it is often the same. For custom slugs, check the URL of the collection.
        /// </summary>
        [JsonProperty("slug")]
        public string Slug { get; set; }
    }
}
