/*
 * Queries OpenSea for NFT assets one page of 20 at a time, either by explicit contract and token
 * pairs or by owner address, and turns each result into a typed asset. GetAssets builds the query
 * string and a cache key from the same parts and serves repeats from an in-memory cache. Otherwise
 * it fetches, deserializes and classifies each asset through GetTypeFromAsset, which may send its
 * own request when the URL gives no hint. GetEventsAsync separately fetches the activity events of
 * one token.
 */
using NLog;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalleryLib.Services
{
    public class OpenSeaService
    {
        #region Data Objects
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One HttpClient serves all requests of this instance, so default headers set on it carry
        /// over to every later call, including GetEventsAsync.
        /// </summary>
        private HttpClient Client = new HttpClient();
        private AssetArrayCache DataCache = new AssetArrayCache();
        public static string ApiUrl { get; set; } = "https://api.opensea.io/api/v1/";
        #endregion
        #region Constants
        /// <summary>
        /// Used both as the page size sent as limit and as the offset step per page.
        /// </summary>
        public const int ItemsPerPage = 20;
        /// <summary>
        /// Trait type names are compared with exact, case-sensitive Equals against each trait's
        /// TraitType when a CryptoKitties asset is unpacked.
        /// </summary>
        private const string PurrstigeTrait = "purrstige";
        private const string EyeColourTrait = "eye_colour";
        private const string VirginityTrait = "virginity";
        private const string GenerationTrait = "generation";
        private const string CooldownTimerTrait = "cooldown_timer";
        private const string PatternTrait = "pattern";
        private const string MouthTrait = "mouth";
        private const string FurTrait = "fur";
        private const string EyeShapeTrait = "eye_shape";
        private const string BaseColourTrait = "base_colour";
        private const string AccentColourTrait = "accent_colour";
        private const string HighlightColourTrait = "highlight_colour";
        private const string SecretTrait = "secret";
        #endregion
        #region Enums
        /// <summary>
        /// Sent as order_direction asc or desc. It is also part of the cache key, so each direction
        /// of a page is cached separately.
        /// </summary>
        public enum SortDirection
        {
            Ascending = 0,
            Descending = 1,
        }
        #endregion
        #region Methods

        #region Public Methods
        /// <summary>
        /// Owner queries start their cache key with owner= followed by the key, so passing that key
        /// removes every cached page and sort order for it. Any combo key that contains the text as
        /// a substring is removed too.
        /// </summary>
        public void ClearCache(string ethKey)
        {
            DataCache.Clear(ethKey);
        }
        /// <summary>
        /// Source.Combos takes precedence over Source.EthKey. When Combos is empty and EthKey is
        /// null or empty, no request is made and an empty list is returned. For a key fetched
        /// before, the result is the cached list object itself.
        /// </summary>
        public async Task<List<IAsset>> GetAssets(Source source, int pageNumber, SortDirection sortDirection = SortDirection.Descending)
        {
            string paramString = "";
            string ownerParameter = "";
            string limitString;
            bool haveData = false;
            List<IAsset> processedResults = new List<IAsset>();

            // The key header is added on the first call and then stays on the shared client.
            if (!Client.DefaultRequestHeaders.Contains("X-API-KEY"))
            {
                Client.DefaultRequestHeaders.Add("X-API-KEY", "YOUR_OPENSEA_API_KEY");
            }

            AssetsResult resultObject = new AssetsResult();
            // Each combo adds both parameters, so two combos give
            // asset_contract_addresses=A&token_ids=1&asset_contract_addresses=B&token_ids=2&.
            // Every part ends with & so that the next part can be appended directly.
            if (source.Combos.Count > 0)
            {
                foreach (var combo in source.Combos)
                {
                    paramString += $"asset_contract_addresses={combo.ContractAddress}&";
                    paramString += $"token_ids={combo.TokenId}&";
                    haveData = true;
                }
            }
            else if (!string.IsNullOrEmpty(source.EthKey))
            {
                ownerParameter = "owner=" + source.EthKey + "&";
                haveData = true;
            }
            if (haveData)
            {
                // Page numbers start at 0, so page 2 sends offset=40. A negative page sends no
                // offset parameter but is still cached under its own key.
                if (pageNumber >= 0)
                {
                    limitString = $"offset={(pageNumber * ItemsPerPage)}&";
                }
                else
                {
                    limitString = "";
                }
                string sortString = sortDirection == SortDirection.Ascending ? "asc" : "desc";
                // Example: owner K, page 1 and descending order give owner=K&--1-Descending. The
                // limit is not part of the key because it is always ItemsPerPage.
                string cacheKey = $"{ownerParameter}-{paramString}-{pageNumber}-{sortDirection}";

                if (DataCache.ContainsKey(cacheKey))
                {
                    processedResults = DataCache.GetCachedDataFor(cacheKey);
                }
                else
                {
                    // For owner K on page 1 this is
                    // owner=K&offset=20&limit=20&order_direction=desc.
                    var parms = $"{ownerParameter}{paramString}{limitString}limit={ItemsPerPage}&order_direction={sortString}";
                    var uri = new Uri(ApiUrl + "assets?" + parms);
                    // GetStringAsync throws on a non-success status, so a failed page is never
                    // cached and the exception reaches the caller.
                    var result = await Client.GetStringAsync(uri);
                    Logger.Info(result);
                    resultObject = JsonConvert.DeserializeObject<AssetsResult>(result);
                    // Output keeps the response order. Assets classified as BrokenLink have no
                    // case in the switch and are left out, so a page can hold fewer than
                    // ItemsPerPage items.
                    foreach (var a in resultObject.Assets)
                    {
                        // Classification can send a synchronous HTTP request for an asset whose
                        // URL has no recognised extension, which blocks this loop while it runs.
                        AssetType type = GetTypeFromAsset(a);
                        Console.WriteLine($"{a.TokenId}-{a.AssetContract.Address}-{a.Name}-{type}");
                        switch (type)
                        {
                            case AssetType.Cryptokitties:
                                // Only this branch replaces an empty or null name, with No Name.
                                var cryptokitty = new CryptokittiesAsset()
                                {
                                    AssetContract = a.AssetContract,
                                    Name = string.IsNullOrEmpty(a.Name) ? "No Name" : a.Name,
                                    Description = a.Description,
                                    ImageUrl = a.ImageUrl,
                                    ImageOriginalUrl = a.ImageOriginalUrl,
                                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                                    Traits = a.Traits,
                                    TokenId = a.TokenId,
                                };
                                // Each trait takes its first matching entry, and a missing text
                                // trait becomes the empty string. A missing virginity trait counts
                                // as virgin; otherwise IsVirgin is true only for the value virgin.
                                // A missing generation becomes 0, while a present one goes through
                                // int.Parse, which throws FormatException on a non-numeric value.
                                cryptokitty.Purrstige = a.Traits.Count(t => t.TraitType.Equals(PurrstigeTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(PurrstigeTrait)).FirstOrDefault().Value : "";
                                cryptokitty.EyeColour = a.Traits.Count(t => t.TraitType.Equals(EyeColourTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(EyeColourTrait)).FirstOrDefault().Value : "";
                                cryptokitty.IsVirgin = a.Traits.Count(t => t.TraitType.Equals(VirginityTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(VirginityTrait)).FirstOrDefault().Value.Equals("virgin") : true;
                                cryptokitty.Generation = a.Traits.Count(t => t.TraitType.Equals(GenerationTrait)) > 0 ? int.Parse(a.Traits.Where(t => t.TraitType.Equals(GenerationTrait)).FirstOrDefault().Value) : 0;
                                cryptokitty.CooldownTimer = a.Traits.Count(t => t.TraitType.Equals(CooldownTimerTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(CooldownTimerTrait)).FirstOrDefault().Value : "";
                                cryptokitty.EyeShape = a.Traits.Count(t => t.TraitType.Equals(EyeShapeTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(EyeShapeTrait)).FirstOrDefault().Value : "";
                                cryptokitty.Fur = a.Traits.Count(t => t.TraitType.Equals(FurTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(FurTrait)).FirstOrDefault().Value : "";
                                cryptokitty.Mouth = a.Traits.Count(t => t.TraitType.Equals(MouthTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(MouthTrait)).FirstOrDefault().Value : "";
                                cryptokitty.Pattern = a.Traits.Count(t => t.TraitType.Equals(PatternTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(PatternTrait)).FirstOrDefault().Value : "";
                                cryptokitty.Secret = a.Traits.Count(t => t.TraitType.Equals(SecretTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(SecretTrait)).FirstOrDefault().Value : "";
                                cryptokitty.BaseColour = a.Traits.Count(t => t.TraitType.Equals(BaseColourTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(BaseColourTrait)).FirstOrDefault().Value : "";
                                cryptokitty.AccentColour = a.Traits.Count(t => t.TraitType.Equals(AccentColourTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(AccentColourTrait)).FirstOrDefault().Value : "";
                                cryptokitty.HighlightColour = a.Traits.Count(t => t.TraitType.Equals(HighlightColourTrait)) > 0 ? a.Traits.Where(t => t.TraitType.Equals(HighlightColourTrait)).FirstOrDefault().Value : "";
                                processedResults.Add(cryptokitty);
                                break;
                            case AssetType.Image:
                                // Only ImageAsset receives the Collection.
                                var imageAsset = new ImageAsset
                                {
                                    AssetContract = a.AssetContract,
                                    Name = a.Name,
                                    Description = a.Description,
                                    ImageUrl = a.ImageUrl,
                                    ImageOriginalUrl = a.ImageOriginalUrl,
                                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                                    Traits = a.Traits,
                                    TokenId = a.TokenId,
                                    Collection = a.Collection,
                                };
                                processedResults.Add(imageAsset);
                                break;
                            case AssetType.SVG:
                                processedResults.Add(new SvgAsset
                                {
                                    AssetContract = a.AssetContract,
                                    Name = a.Name,
                                    Description = a.Description,
                                    ImageUrl = a.ImageUrl,
                                    ImageOriginalUrl = a.ImageOriginalUrl,
                                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                                    Traits = a.Traits,
                                    TokenId = a.TokenId,
                                });
                                break;
                            case AssetType.Video:
                                // Video and audio assets also carry AnimationUrl and
                                // AnimationOriginalUrl; classification looks at AnimationUrl first
                                // whenever it is set.
                                processedResults.Add(new VideoAsset
                                {
                                    AssetContract = a.AssetContract,
                                    Name = a.Name,
                                    Description = a.Description,
                                    ImageUrl = a.ImageUrl,
                                    ImageOriginalUrl = a.ImageOriginalUrl,
                                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                                    Traits = a.Traits,
                                    TokenId = a.TokenId,
                                    AnimationUrl = a.AnimationUrl,
                                    AnimationOriginalUrl = a.AnimationOriginalUrl,
                                });
                                break;
                            case AssetType.Audio:
                                processedResults.Add(new AudioAsset
                                {
                                    AssetContract = a.AssetContract,
                                    Name = a.Name,
                                    Description = a.Description,
                                    ImageUrl = a.ImageUrl,
                                    ImageOriginalUrl = a.ImageOriginalUrl,
                                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                                    Traits = a.Traits,
                                    TokenId = a.TokenId,
                                    AnimationUrl = a.AnimationUrl,
                                    AnimationOriginalUrl = a.AnimationOriginalUrl,
                                });
                                break;
                        }
                    }
                    // The list is cached even when empty, so a page with no results is not
                    // requested again until ClearCache removes it.
                    DataCache.Add(cacheKey, processedResults);
                }
            }
            return processedResults;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Picks the type from these checks, in order: a contract name containing Kitties, then a
        /// known extension anywhere in the lowercased URL, then the Content-type header of a live
        /// request. AnimationUrl is examined instead of ImageUrl whenever it is set. A URL ending
        /// in /clip.MP4 lowercases to .mp4 and becomes Video. The checks are substring tests, so an
        /// image extension found anywhere in the URL wins over a later .svg.
        /// </summary>
        private AssetType GetTypeFromAsset(IAsset asset)
        {
            Uri uri = (asset.AnimationUrl == null) ? asset.ImageUrl : asset.AnimationUrl;
            string uriString = uri?.AbsoluteUri.ToLower() ?? "";
            // Stays BrokenLink when the URL is null, when the request fails, or when the
            // Content-type matches none of the tests.
            AssetType assetType = AssetType.BrokenLink;
            // The contract name is checked before the URL, so a kitty with a .png image is still
            // Cryptokitties.
            if (asset.AssetContract.Name.Contains("Kitties"))
            {
                assetType = AssetType.Cryptokitties;
            }
            else if (uriString.Contains(".png") || uriString.Contains(".jpg") || uriString.Contains(".jpeg") || uriString.Contains(".gif") || uriString.Contains(".bmp"))
            {
                assetType = AssetType.Image;
            }
            else if (uriString.Contains(".svg"))
            {
                assetType = AssetType.SVG;
            }
            else if (uriString.Contains(".mp3") || uriString.Contains(".wav") || uriString.Contains(".ogg") || uriString.Contains(".aac") || uriString.Contains(".flac"))
            {
                assetType = AssetType.Audio;
            }
            else if (uriString.Contains(".mp4"))
            {
                assetType = AssetType.Video;
            }
            else if (uri != null)
            {
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)WebRequest.Create(uri).GetResponse();
                }
                catch (WebException)
                {
                    // The link answers with an error or cannot be reached, so it stays a broken link
                    return assetType;
                }

                string contentType;
                // The response stream is disposed without reading the body; only the headers are
                // used.
                using (response.GetResponseStream())
                {
                    contentType = response.Headers["Content-type"];
                }
                response.Close();
                // svg is tested before image because an SVG type such as image/svg+xml also
                // contains image.
                if (contentType.Contains("svg")) { assetType = AssetType.SVG; }
                else if (contentType.Contains("image")) { assetType = AssetType.Image; }
                else if (contentType.Contains("audio")) { assetType = AssetType.Audio; }
                else if (contentType.Contains("video")) { assetType = AssetType.Video; }
            }
            return assetType;
        }
        #endregion
        /// <summary>
        /// Fetches the events of one token, with no caching. The X-API-KEY header is present only
        /// if GetAssets has already run on this instance, because only that method adds it.
        /// </summary>
        public async Task<EventsResult> GetEventsAsync(string assetContract, string tokenId)
        {
            string parameters = $@"{ApiUrl}events?asset_contract_address={assetContract}&token_id={tokenId}";
            var result = await Client.GetStringAsync(parameters);
            return JsonConvert.DeserializeObject<EventsResult>(result);
        }
        #endregion

    }
}
