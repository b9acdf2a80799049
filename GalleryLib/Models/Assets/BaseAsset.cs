/*
 * Holds the asset fields shared by every asset model as read from JSON, plus derived image sources
 * that pick the best available URL for each display size. Subclasses supply the type, label and
 * MIME type. Reading those three on a plain BaseAsset throws NotSupportedException.
 */
using GalleryLib.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalleryLib.Models.Assets
{
    public class BaseAsset : IAsset
    {
        public virtual AssetType Type => throw new NotSupportedException();

        public virtual string TypeDescription => throw new NotSupportedException();

        public virtual string MimeType => throw new NotSupportedException();

        [JsonProperty("token_id")]
        public string TokenId { get; set; }
        [JsonProperty("background_color")]
        public string BackgroundColour { get; set; }
        [JsonProperty("asset_contract")]
        public AssetContract AssetContract { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        [JsonProperty("external_link")]
        public string ExternalLink { get; set; }
        /// <summary>
        /// Falls back from thumbnail to preview to ImageUrl. For example, with only a preview URL
        /// set, the preview is used. The casts give both branches of each conditional the
        /// ImageSource type through the implicit Uri conversion.
        /// </summary>
        public ImageSource DisplayImageSmall => ImageThumbnailUrl != null ? (ImageSource)ImageThumbnailUrl : ImagePreviewUrl != null ? (ImageSource)ImagePreviewUrl : ImageUrl;
        public ImageSource DisplayImageMedium => ImageUrl != null ? (ImageSource)ImageUrl : ImageThumbnailUrl;
        /// <summary>
        /// Prefers the original-size URL, otherwise ImageUrl.
        /// </summary>
        public ImageSource DisplayImageLarge => ImageOriginalUrl != null ? (ImageSource)ImageOriginalUrl : ImageUrl;
        [JsonProperty("image_original_url")]
        public Uri ImageOriginalUrl { get; set; }
        [JsonProperty("image_url")]
        public Uri ImageUrl { get; set; }
        [JsonProperty("image_preview_url")]
        public Uri ImagePreviewUrl { get; set; }
        [JsonProperty("image_thumbnail_url")]
        public Uri ImageThumbnailUrl { get; set; }
        [JsonProperty("animation_url")]
        public Uri AnimationUrl { get; set; }
        [JsonProperty("animation_original_url")]
        public Uri AnimationOriginalUrl { get; set; }
        [JsonProperty("collection")]
        public Collection Collection { get; set; }

        /// <summary>
        /// Starts as an empty list, so HasTraits is false unless traits are deserialized or added.
        /// </summary>
        public List<Trait> Traits { get; set; } = new List<Trait>();
        public bool HasTraits => Traits.Count > 0;
    }
}
