/*
 * Describes an asset owner read from JSON: address, profile image URL, user, config and a linked
 * account id.
 */
using Newtonsoft.Json;
using System;

namespace GalleryLib.Models
{
    public class Owner
    {
        public string Address { get; set; }
        [JsonProperty("profile_img_url")]
        public Uri ProfileImageUrl { get; set; }
        public string User { get; set; }
        public string Config { get; set; }
        [JsonProperty("discord_id")]
        public string DiscordId { get; set; }
    }
}
