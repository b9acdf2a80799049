/*
 * Represents a video asset, reported as type Video with the label "Video" and the MIME type
 * video/mp4.
 */
using System;

namespace GalleryLib.Models.Assets
{
    public class VideoAsset : BaseAsset
    {
        public VideoAsset() { }

        public override AssetType Type => AssetType.Video;

        public override string TypeDescription => "Video";

        public override string MimeType => "video/mp4";
    }
}
