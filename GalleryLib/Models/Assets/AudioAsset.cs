/*
 * Represents an audio asset, reported as type Audio with the label "Audio" and the MIME type
 * audio/mp3.
 */
using System;

namespace GalleryLib.Models.Assets
{
    /// <summary>
    /// An MP3 audio file
    /// </summary>
    public class AudioAsset:BaseAsset
    {
        public AudioAsset() { }
        public override AssetType Type => AssetType.Audio;

        public override string TypeDescription => "Audio";
        public override string MimeType => "audio/mp3";
    }
}
