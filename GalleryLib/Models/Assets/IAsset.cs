/*
 * Defines the asset categories and the contract that asset models share. BaseAsset implements it,
 * so code can hold any asset through this interface and read its URLs, traits, type and MIME type.
 * TypeDescription is not part of it.
 */
using GalleryLib.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalleryLib.Models.Assets
{
    /// <summary>
    /// Based on: https://docs.opensea.io/reference/asset-object
    /// </summary>
    public enum AssetType { Image, SVG, Video, Audio, Cryptokitties, BrokenLink }
    public interface IAsset
    {
        string TokenId { get; set; }
        string BackgroundColour { get; set; }
        AssetContract AssetContract { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string ExternalLink { get; set; }
        /// <summary>
        /// Resolved through BaseAsset's fallback chains, even for SvgAsset, whose hiding members do
        /// not implement the interface.
        /// </summary>
        ImageSource DisplayImageSmall { get; }
        ImageSource DisplayImageMedium { get; }
        ImageSource DisplayImageLarge { get; }        
        Uri ImageOriginalUrl { get; set; }
        Uri ImageUrl { get; set; }
        Uri ImagePreviewUrl { get; set; }
        Uri ImageThumbnailUrl { get; set; }
        Uri AnimationUrl { get; set; }
        Uri AnimationOriginalUrl { get; set; }

        List<Trait> Traits { get; set; }
        AssetType Type { get; }

        bool HasTraits { get; }
        string MimeType { get; }
    }
}
