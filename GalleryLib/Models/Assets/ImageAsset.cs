/*
 * Represents a still image asset, reported as type Image with the label "Image" and the MIME type
 * image/jpeg.
 */
using System;
using Xamarin.Forms;

namespace GalleryLib.Models.Assets
{
    public class ImageAsset : BaseAsset
    {
        public ImageAsset() { }
        public override AssetType Type => AssetType.Image;

        public override string TypeDescription => "Image";

        public override string MimeType => "image/jpeg";
    }
}
