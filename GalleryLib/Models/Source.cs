/*
 * Describes a content source with an Ethereum key, a logo and a dapp address, and lists the
 * contract and token pairs it draws from. Its display flags derive from the key and the website
 * kind.
 */
using GalleryLib.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalleryLib.Models
{
    public class ContractTokenCombo
    {
        public string CollectionSlug { get; set; }
        public string ContractAddress{ get; set; }
        public string TokenId { get; set; }
    }
    public class Source
    {
        public Source()
        {
            // The property starts null on each new instance, so every Source creates its own
            // OpenSeaService.
            if (_OpenSeaService == null)
            {               
                _OpenSeaService = new OpenSeaService();                
            }
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public string EthKey { get; set; }
        public Uri Logo { get; set; }
        public string DappAddress { get; set; }
        public bool IsKeyVisible { get { return !string.IsNullOrEmpty(EthKey); } }
        
        public bool IsW3WebSite { get; set; }
        /// <summary>
        /// Always the inverse of IsW3WebSite, since it has no setter of its own.
        /// </summary>
        public bool IsOrdinaryWebSite {  get { return !IsW3WebSite; } }
        public List<ContractTokenCombo> Combos { get; set; } = new List<ContractTokenCombo>();
        
        private OpenSeaService _OpenSeaService { get; set; }
        
    }
}
