/*
 * Holds the details of an artwork to mint: name, artist, image URLs, grade, prices, remaining
 * prints and whether it is physical.
 */
using System;

namespace GalleryLib.Models
{
    public class MintAbi
    {
       #region model properties
       /// <summary>
       /// Defaults to the local time at which the object is created.
       /// </summary>
       public DateTime DateCreatedByArtist { get; set; } = DateTime.Now;
       public string Name { get; set; } 
        public string Artist { get; set; } 
        public string ThumbnailUrl { get; set; } 
        public string MainUrl { get; set; } 
        public string Grade { get; set; } 
        public string Uri { get; set; }
        public int Price { get; set; }
        public int BasePrice { get; set; }
        public int RemainingPrints { get; set; }
        public bool IsPhysical { get; set; }
       #endregion
    }
}
