/*
 * Represents an SVG image asset, typed SVG with the MIME type image/svg+xml.
 */
using System;
using Xamarin.Forms;

namespace GalleryLib.Models.Assets
{
    public class SvgAsset : BaseAsset
    {
        public SvgAsset() { }

        public override AssetType Type => AssetType.SVG;

        public override string TypeDescription => "Image";

        public override string MimeType => "image/svg+xml";
        /// <summary>
        /// These hide the base members and use the original URL at every size. Only calls through
        /// an SvgAsset-typed reference reach them.
        /// </summary>
        public new ImageSource DisplayImageSmall => ImageSource.FromUri(ImageOriginalUrl);
        public new ImageSource DisplayImageMedium => ImageSource.FromUri(ImageOriginalUrl);
        public new ImageSource DisplayImageLarge => ImageSource.FromUri(ImageOriginalUrl);
    }
}
