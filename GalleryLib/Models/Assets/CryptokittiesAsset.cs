/*
 * Models an image asset with its cat attributes and maps its eye colour to a background page. The
 * first instance constructed fills a static table of named colours that all instances share.
 * BackgroundColorHtml looks up EyeColour in that table, builds a one-line HTML page whose body
 * uses the matching background colour, and logs the result.
 */
using NLog;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalleryLib.Models.Assets
{
    public class CryptokittiesAsset : BaseAsset
    {
        public CryptokittiesAsset()
        {
            // ColourMaps is static, so this Count check fills it once for the whole type. Without
            // the check, a second instance would call Add with keys that already exist and get an
            // ArgumentException.
            if(ColourMaps.Count == 0)
            {
                ColourMaps.Add("coral", new KittyColour { Name = "coral", MainColour = "#45f0f4", BgColour="#c5eefa" });
                ColourMaps.Add("babyblue", new KittyColour { Name = "babyblue", MainColour = "#4eb4f9", BgColour="#dcebfc" });
                ColourMaps.Add("topaz", new KittyColour { Name = "topaz", MainColour = "#0ba09c", BgColour="#d1eeeb" });
                ColourMaps.Add("mintgreen", new KittyColour { Name = "mintgreen", MainColour = "#43edac", BgColour="#cdf5d4" });
                ColourMaps.Add("limegreen", new KittyColour { Name = "limegreen", MainColour = "#aef72f", BgColour="#d9f5cb" });
                ColourMaps.Add("babypuke", new KittyColour { Name = "babypuke", MainColour = "#bcba5e", BgColour="#eff1e0" });
                ColourMaps.Add("chestnut", new KittyColour { Name = "chestnut", MainColour = "#a56429", BgColour="#efe1da" });
                ColourMaps.Add("strawberry", new KittyColour { Name = "strawberry", MainColour = "#ef4b62", BgColour="#fcdede" });
                ColourMaps.Add("pumpkin", new KittyColour { Name = "pumpkin", MainColour = "#ffa039", BgColour="#fae1ca" });
                ColourMaps.Add("gold", new KittyColour { Name = "gold", MainColour = "#fcdf35", BgColour="#faf4cf" });
                ColourMaps.Add("sizzurp", new KittyColour { Name = "sizzurp", MainColour = "#7c40ff", BgColour="#dfdffa" });
                ColourMaps.Add("bubblegum", new KittyColour { Name = "bubblegum", MainColour = "#ef52d1", BgColour="#fadff4" });
                ColourMaps.Add("violet", new KittyColour { Name = "violet", MainColour = "#ba8aff", BgColour="#ede2f5" });
                ColourMaps.Add("thundergrey", new KittyColour { Name = "thundergrey", MainColour = "#828282", BgColour="#eee9e8" });
            }
        }
        /// <summary>
        /// Reports itself as a JPEG of type Image, not as a separate asset type.
        /// </summary>
        public override AssetType Type => AssetType.Image;
        public override string TypeDescription => "Image";
        public override string MimeType => "image/jpeg";

        public int Generation { get; set; }
        public string EyeColour { get; set; }
        /// <summary>
        /// Builds a new page on every read. EyeColour must be one of the table's keys, matched
        /// case-sensitively. A null or unknown value makes the indexer throw before anything is
        /// logged.
        /// </summary>
        public HtmlWebViewSource BackgroundColorHtml
        {
            get
            {
                var webViewSource = new HtmlWebViewSource();
                webViewSource.Html = "<!DOCTYPE html>  <head />    <body  style=\"background-color:" + ColourMaps[EyeColour].BgColour + ";\">     </ body ></ html > ";
                Logger.Info($"BackgroundColorHtml:{webViewSource}");

                return webViewSource;
            }
        }

        public bool IsVirgin { get; set; }
        public string CooldownTimer { get; set; }
        public string Purrstige { get; set; }
        public string Pattern { get; set; }
        public string Fur { get; set; }
        public string Mouth { get; set; }
        public string EyeShape { get; set; }
        public string BaseColour { get; set; }
        public string AccentColour { get; set; }
        public string HighlightColour { get; set; }
        public string Secret { get; set; }

        private static Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by the colour name, which each entry repeats in Name. BackgroundColorHtml reads
        /// only BgColour from an entry.
        /// </summary>
        private static Dictionary<string, KittyColour> ColourMaps = new Dictionary<string, KittyColour>();


        public class KittyColour
        {
            public string Name { get; set; }
            public string MainColour { get; set; }
            public string BgColour { get; set; }
        }

        /// <summary>
        /// Groups cooldown values and readiness flags.
        /// </summary>
        public class Status
        {
            public int CoolDown { get; set; }
            public int CoolDownIndex { get; set; }
            public bool IsReady { get; set; }
            public bool IsGestating { get; set; }
        }

        /// <summary>
        /// Private, so only code inside this asset class can use it.
        /// </summary>
        private class Purrs
        {
            public int Count { get; set; }
            public bool IsPurred { get; set; }
        }
    }
}
