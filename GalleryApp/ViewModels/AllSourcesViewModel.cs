/*
 * Builds a fixed catalogue of art sources for a list screen and exposes which ad unit identifier
 * that screen should request. The constructor fills Sources once with hard-coded entries, so
 * nothing here is loaded from storage or the network. Entries come in two shapes: one lists
 * explicit contract and token pairs in Combos, while the rest point at a site through DappAddress
 * and leave Combos unset. AdUnitId reads static settings on App on every get, so a change to those
 * settings takes effect the next time a binding reads the property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using GalleryLib.Models;
using Xamarin.Forms;

namespace GalleryApp.ViewModels
{
    public class AllSourcesViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialized at declaration, so it is never null when the constructor runs. The setter
        /// raises no PropertyChanged, so assigning a new collection after a view has bound would
        /// not reach that view, whereas Add and Remove on this instance do notify it.
        /// </summary>
        public ObservableCollection<Source> Sources { get; set; } = new ObservableCollection<Source>();


        /// <summary>
        /// Every instance repeats the same additions, so two view models hold separate but
        /// identical lists. The order of the Add calls below is the order the collection keeps and
        /// hands to anything bound to it.
        /// </summary>
        public AllSourcesViewModel()
        {
            // This is the only entry built from Combos and the only one with no DappAddress. Each
            // ContractTokenCombo pairs a contract address string with a token identifier string.
            this.Sources.Add(new Source()
            {
                Name = "Alex Morgan",
                Description = "A selection of art from the developer of this app.",
                Combos = new List<ContractTokenCombo>()
                {
                    new ContractTokenCombo()
                    {
                        // The first ten combos share one contract address and the last two share
                        // another. Token identifiers are strings kept in the order written rather
                        // than sorted, so 693 and 697 come after 910.
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "902"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "903"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "904"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "905"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "906"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "908"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "909"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "910"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "693"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60",
                        TokenId = "697"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0xd07dc4262bcdbf85190c01c996b4c06a461d2430",
                        TokenId = "27807"
                    },
                    new ContractTokenCombo()
                    {
                        ContractAddress = "0xd07dc4262bcdbf85190c01c996b4c06a461d2430",
                        TokenId = "10356"
                    },
                },
                Logo = new Uri("https://images.example/profile.jpg"),
                IsW3WebSite = false
            });
            // From here on, each entry names a site by host in DappAddress instead of listing
            // tokens. IsW3WebSite is set per entry: true for this and the next six, and false for
            // the last two.
            this.Sources.Add(new Source()
            {
                Name = "OpenSea",
                Description = "OpenSea is a marketplace for digital goods, including collectibles, gaming items, digital art, and other digital assets that are backed by a blockchain like Ethereum",
                DappAddress = "opensea.io",
                Logo = new Uri("https://opensea.io/static/images/logos/opensea-logo.png"),
                IsW3WebSite = true
            });
            this.Sources.Add(new Source()
            {
                Name = "Blockchain Art Exchange",
                Description = "Online gallery curated by Robin Lane",
                DappAddress = "mybae.io",
                Logo = new Uri("https://www.mybae.io/logo.png"),
                IsW3WebSite = true
            });
            this.Sources.Add(new Source()
            {
                Name = "Rarible",
                Description = "Create and sell digital collectibles secured with blockchain.",
                Logo = new Uri("https://pbs.twimg.com/profile_images/1215352997179297792/AT2FCZhE_400x400.jpg"),
                DappAddress = "app.rarible.com",
                IsW3WebSite = true
            });
            this.Sources.Add(new Source()
            {
                Name = "Superrare",
                Description = "SuperRare is a marketplace to collect and trade unique, single-edition digital artworks.",
                Logo = new Uri("https://pbs.twimg.com/profile_images/980939084637048833/Hr3WdoK4_400x400.jpg"),
                DappAddress = "superrare.co",
                IsW3WebSite = true
            });
            // This entry and the next two reuse the logo string of the entry above. Each
            // initializer still constructs its own Uri object from that string.
            this.Sources.Add(new Source()
            {
                Name = "Async Art",
                Description = "Async Art is a new art movement built on the blockchain. Create, collect, and trade programmable art: digital paintings split into \"Layers\", which you can use to affect the overall image",
                Logo = new Uri("https://pbs.twimg.com/profile_images/980939084637048833/Hr3WdoK4_400x400.jpg"),
                DappAddress = "async.art",
                IsW3WebSite = true
            });
            this.Sources.Add(new Source()
            {
                Name = "KnownOrigin",
                Description = "KnownOrigin is a marketplace to discover, collect and sell rare, limited edition digital artwork by artists from around the world.",
                Logo = new Uri("https://pbs.twimg.com/profile_images/980939084637048833/Hr3WdoK4_400x400.jpg"),
                DappAddress = "knownorigin.io",
                IsW3WebSite = true
            });
            this.Sources.Add(new Source()
            {
                Name = "Foundation",
                Description = "WE’RE BRINGING DIGITAL CREATORS, CRYPTO NATIVES, AND COLLECTORS TOGETHER TO MOVE CULTURE FORWARD.",
                Logo = new Uri("https://pbs.twimg.com/profile_images/980939084637048833/Hr3WdoK4_400x400.jpg"),
                DappAddress = "foundation.app",
                IsW3WebSite = true
            });
            // This entry and the next set IsW3WebSite to false while still giving a DappAddress,
            // so the flag and the presence of an address vary independently.
            this.Sources.Add(new Source()
            {
                Name = "Mintable",
                Description = "Mintable is a marketplace to buy and sell digital items on the blockchain (NFTs also known as ERC-721s).",
                Logo = new Uri("https://gblobscdn.gitbook.com/spaces%2F-MBMfw1KGuBM0Z3DpPUt%2Favatar-1594626614037.png?alt=media"),
                DappAddress = "mintable.app",
                IsW3WebSite = false
            });
            this.Sources.Add(new Source()
            {
                Name = "Nifty Gateway",
                Description = "Nifty Gateway is the premier marketplace for Nifties, which are digital items you can truly own.",
                Logo = new Uri("https://res.cloudinary.com/nifty-gateway/image/upload/q_auto:good,w_500/v1576344316/nifty-builder-images/kyhclu5quebqm4sit0he.png"),
                DappAddress = "niftygateway.com",
                IsW3WebSite = false
            });

        }
        /// <summary>
        /// Chooses the ad unit identifier on each read instead of caching it. Test mode takes
        /// priority over the platform: when App.UseTestAds is true, the platform is never checked.
        /// Otherwise iOS and Android each get their own identifier, and any other RuntimePlatform
        /// value falls through and returns the initial value unchanged.
        /// </summary>
        public string AdUnitId
        {
            get
            {
                string id = "";
                if (App.UseTestAds)
                {
                    id = App.TestAdvertisingId;
                }
                else
                {
                    // Compares against the Xamarin.Forms platform name constants. For example, on
                    // Android the first test fails and the second selects
                    // App.AndroidAdvertisingId.
                    if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                        id = App.iOSAdvertisingId;
                    else if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                        id = App.AndroidAdvertisingId;
                }
                return id;
            }
        }
    }
}
