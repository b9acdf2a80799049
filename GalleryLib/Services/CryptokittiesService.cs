/*
 * Fetches one CryptoKitties token by id from the configured API and wraps the first returned asset
 * as a CryptokittiesAsset. The result is kept in a per-instance cache keyed by id, and ClearCache
 * removes every cached id that contains the given text.
 */
using NLog;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalleryLib.Services
{
    public class CryptokittiesService
    {
        #region Data Objects
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private HttpClient Client = new HttpClient();
        private AssetCache DataCache = new AssetCache();
        public static string ApiUrl { get; set; } = "https://public.api.cryptokitties.co/v1/";
        #endregion
        #region Constants
        public const int ItemsPerPage = 20;
        #endregion
        #region Methods

        #region Public Methods
        public void ClearCache(string ethKey)
        {
            DataCache.Clear(ethKey);
        }
        public async Task<IAsset> GetKittyByIdAsync(string id)
        {
            // The key header is added to the shared HttpClient once, on the first call, and reused
            // by later requests.
            if (!Client.DefaultRequestHeaders.Contains("X-API-KEY"))
            {
                Client.DefaultRequestHeaders.Add("X-API-KEY", "YOUR_CRYPTOKITTIES_API_KEY");
            }
            AssetsResult resultObject = new AssetsResult();
            // A null id is used for the cache key and for the request as the empty string.
            string cacheKey = id ?? "";
            IAsset cryptokitty;
            if (DataCache.ContainsKey(cacheKey))
            {
                cryptokitty = DataCache.GetCachedDataFor(cacheKey);
            }
            else
            {
                var uri = new Uri(ApiUrl + "kitties/" + (id ?? ""));
                // GetStringAsync throws on a non-success status, and then nothing is cached.
                var result = await Client.GetStringAsync(uri);
                Logger.Info(result);
                resultObject = JsonConvert.DeserializeObject<AssetsResult>(result);
                // Only the first asset of the response is used; an empty Assets list throws
                // ArgumentOutOfRangeException.
                var a = resultObject.Assets[0];
                // Unlike OpenSeaService, traits are copied as a list here and are not unpacked
                // into the kitty's named properties.
                cryptokitty = new CryptokittiesAsset()
                {
                    AssetContract = a.AssetContract,
                    Name = a.Name,
                    Description = a.Description,
                    ImageUrl = a.ImageUrl,
                    ImageOriginalUrl = a.ImageOriginalUrl,
                    ImageThumbnailUrl = a.ImageThumbnailUrl,
                    Traits = a.Traits,
                    TokenId = a.TokenId,
                };
                Console.WriteLine(cryptokitty.TokenId + "-" + cryptokitty.AssetContract.Address + "-" + cryptokitty.Name);
                DataCache.Add(cacheKey, cryptokitty);
            }
            return cryptokitty;
        }
        #endregion

        #endregion
    }
}
