/*
 * Picks which of four caller-assigned templates renders an asset in a list, keyed on the asset's
 * Type. Any type without a template, including Cryptokitties, raises an exception.
 */
using System;
using GalleryApp.ViewModels;
using GalleryLib.Models.Assets;
using Xamarin.Forms;

namespace GalleryApp
{
    public class AssetDataTemplateSelector : DataTemplateSelector
    {
        public AssetDataTemplateSelector()
        {
        }

        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate SvgTemplate { get; set; }
        public DataTemplate AudioTemplate { get; set; }
        public DataTemplate VideoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must implement IAsset, or the cast throws; a null item throws when Type is
            // read.
            var asset = (IAsset)item;
            switch (asset.Type)
            {
                case AssetType.Image:
                    return ImageTemplate;
                case AssetType.SVG:
                    return SvgTemplate;
                case AssetType.Video:
                    return VideoTemplate;
                case AssetType.Audio:
                    return AudioTemplate;
                // Cryptokitties assets have no list template here, so a list that binds one fails
                // at render time.
                case AssetType.Cryptokitties:
                    throw new Exception();
                default:
                    throw new Exception();
            }
        }
    }
}
