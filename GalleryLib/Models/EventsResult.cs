/*
 * Wraps the asset_events array of an events response as a list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalleryLib.Models
{
    public class EventsResult
    {
        [JsonProperty("asset_events")]
        public List<Event> Events { get; set; }
    }
}
