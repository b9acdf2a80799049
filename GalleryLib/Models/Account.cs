using Newtonsoft.Json;
using System;

namespace GalleryLib.Models
{
    /// <summary>
    /// Newtonsoft.Json matches unannotated properties by name, ignoring case, so "user", "address"
    /// and "config" bind without a JsonProperty attribute.
    /// </summary>
    public class Account
    {
        /// <summary>
        /// User information for who owns this token; if null, it means the NFT has not yet been claimed by its minter. 
        /// </summary>
        public User User { get; set; }
        /// <summary>
        /// The Ethereum address of the NFT owner. Every user should have an address.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// The user's currently set profile image URL.
        /// </summary>
        [JsonProperty("profile_img_url")]
        public Uri ProfileImage { get; set; }
        /// <summary>
        /// The user's account configuration setting; allowed values are the empty string "", "'verified"', "moderator"', or "'admin"'. If the configuration value is '"verified"', this means the OpenSea team has been in contact with this user and verified the authenticity of their account.
        /// </summary>
        public string Config { get; set; }
    }
}
