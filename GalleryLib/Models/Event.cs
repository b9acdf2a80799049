using Newtonsoft.Json;
using System;

namespace GalleryLib.Models
{
    /// <summary>
    /// TotalPrice stays a string because wei amounts overflow long above about 9.22 ETH, since
    /// long.MaxValue is about 9.22e18 wei.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Binds only to "id", not a snake_case key.
        /// </summary>
        public long Id { get; set; }
        public int EventNumber { get; set; }
        public Transaction Transaction { get; set; }
        /// <summary>
        /// The activity event type. Event types can be successful or created, canceled, or expired events.
        /// </summary>
        [JsonProperty("event_type")]
        public string EventType { get; set; }
        /// <summary>
        /// When the event occurred on OpenSea.
        /// </summary>
        [JsonProperty("event_timestamp")]
        public DateTime EventTimestamp { get; set; }
        /// <summary>
        /// Total price paid for the asset, defined as sale price plus fees, in the payment asset's smallest unit, like wei, satoshi, or stroop.
        /// </summary>
        [JsonProperty("total_price")]
        public string TotalPrice { get; set; }
    }
}
