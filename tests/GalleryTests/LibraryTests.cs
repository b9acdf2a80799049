/*
 * Calls OpenSeaService, CryptokittiesService and NewsFeed directly against the shared test server
 * and checks paging, sort order, caching, the asset kind built for each item, token-pair queries,
 * events, kitty lookup, the news window and the error raised when the key is refused. Results are
 * compared with the sample data, and StandInServer.Requests is counted to tell cache hits from
 * fetches. The last test repoints the library's static URLs and restores them in finally, since
 * every class in the Server collection shares them.
 */
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GalleryLib.Services;
using OpenSeaServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static GalleryLib.Services.OpenSeaService;

namespace GalleryTests
{
    [Collection("Server")]
    public class LibraryTests
    {
        private readonly ServerFixture Fixture;

        public LibraryTests(ServerFixture fixture)
        {
            Fixture = fixture;
        }

        [Fact]
        public async Task GetAssetsPagesOrdersAndCachesByOwner()
        {
            var service = new OpenSeaService();
            var source = new Source { EthKey = ServerFixture.SampleAddress };
            var first = await service.GetAssets(source, 0, SortDirection.Ascending);
            var second = await service.GetAssets(source, 1, SortDirection.Ascending);
            var descending = await service.GetAssets(source, 0);

            // 26 assets split as 20 and 6, and 26 distinct names show the two pages do not
            // overlap; ascending puts Harbour Dawn first, while the default order puts Low Hum
            // first.
            Assert.Equal(20, first.Count);
            Assert.Equal(6, second.Count);
            Assert.Equal(26, first.Concat(second).Select(a => a.Name).Distinct().Count());
            Assert.Equal("Harbour Dawn", first[0].Name);
            Assert.Equal("Low Hum", descending[0].Name);

            int requests = StandInServer.Requests.Count;
            // The same query returns the very same list with no new request; after ClearCache for
            // the owner, one new request yields a new list.
            Assert.Same(first, await service.GetAssets(source, 0, SortDirection.Ascending));
            Assert.Equal(requests, StandInServer.Requests.Count);
            service.ClearCache(ServerFixture.SampleAddress);
            Assert.NotSame(first, await service.GetAssets(source, 0, SortDirection.Ascending));
            Assert.Equal(requests + 1, StandInServer.Requests.Count);

            // two pages asking for the same query at once both get it
            var both = await Task.WhenAll(service.GetAssets(source, 1), service.GetAssets(source, 1));
            // Two identical queries in flight at once must both complete with the full six items.
            Assert.All(both, b => Assert.Equal(6, b.Count));
        }

        [Fact]
        public async Task GetAssetsBuildsEveryKind()
        {
            var service = new OpenSeaService();
            var sample = await service.GetAssets(new Source { EthKey = ServerFixture.SampleAddress }, 0, SortDirection.Ascending);
            sample.AddRange(await service.GetAssets(new Source { EthKey = ServerFixture.SampleAddress }, 1, SortDirection.Ascending));
            var kinds = sample.GroupBy(a => a.GetType().Name).ToDictionary(g => g.Key, g => g.Count());
            // The five kinds add up to 9 + 4 + 4 + 3 + 6 = 26, the whole sample collection.
            Assert.Equal(new Dictionary<string, int> { ["ImageAsset"] = 9, ["SvgAsset"] = 4, ["AudioAsset"] = 4, ["VideoAsset"] = 3, ["CryptokittiesAsset"] = 6 }, kinds);
            Assert.IsType<ImageAsset>(sample.Single(a => a.Name == "Mystery Box"));
            Assert.IsType<AudioAsset>(sample.Single(a => a.Name == "Low Hum"));

            // links answering with neither image, audio nor video, with 404, or missing altogether are skipped
            var misc = await service.GetAssets(new Source { EthKey = ServerFixture.MiscAddress }, 0);
            // Only four of the misc owner's items are kept, each built as the kind its link
            // answers with.
            Assert.Equal(new[] { "Plain Film:VideoAsset", "Plain Song:AudioAsset", "Plain Drawing:SvgAsset", "Plain Picture:ImageAsset" }, misc.Select(a => $"{a.Name}:{a.GetType().Name}"));

            var kitty = (CryptokittiesAsset)sample.Single(a => a.TokenId == "1001");
            Assert.Equal(("coral", 3, false, "swift", "tigerpunk", "royalpurple", "wild_c"), (kitty.EyeColour, kitty.Generation, kitty.IsVirgin, kitty.CooldownTimer, kitty.Pattern, kitty.HighlightColour, kitty.Secret));
            var stray = (CryptokittiesAsset)sample.Single(a => a.TokenId == "1006");
            // A kitty with generation 0 is reported as virgin, the earlier one with generation 3
            // as not.
            Assert.Equal((true, 0, "gold"), (stray.IsVirgin, stray.Generation, stray.EyeColour));
        }

        [Fact]
        public async Task GetAssetsByTokenPairsWithoutOffset()
        {
            var combos = new[] { "902", "903", "904", "905", "906", "908", "909", "910", "693", "697" }
                .Select(t => new ContractTokenCombo { ContractAddress = "0x677d8fe828fd7143ff3cee5883b7fc81e7c2de60", TokenId = t })
                .Append(new ContractTokenCombo { ContractAddress = "0xd07dc4262bcdbf85190c01c996b4c06a461d2430", TokenId = "27807" })
                .ToList();
            // Eleven pairs over two contracts are requested with page -1; both token lists are
            // sorted before comparing, so the order the server returns does not matter.
            var assets = await new OpenSeaService().GetAssets(new Source { Combos = combos }, -1);

            Assert.Equal(combos.Select(c => c.TokenId).OrderBy(t => t), assets.Select(a => a.TokenId).OrderBy(t => t));
            string query = StandInServer.Requests.Last(r => r.StartsWith("/api/v1/assets"));
            // With page -1 the query carries no offset, and each token id, such as 27807, goes
            // into token_ids.
            Assert.DoesNotContain("offset=", query);
            Assert.Contains("token_ids=27807", query);
        }

        [Fact]
        public async Task GetEventsAndKittyById()
        {
            var events = await new OpenSeaService().GetEventsAsync("0x5eaf0a3b1c2d4e6f708192a3b4c5d6e7f8091a2b", "1");
            // Event types come back lower-case here; the events page capitalises and numbers them.
            Assert.Equal(new[] { "created", "successful", "transfer" }, events.Events.Select(e => e.EventType));
            // The price is kept as a string of the full integer amount.
            Assert.Equal("250000000000000000", events.Events[1].TotalPrice);
            Assert.Equal(ServerFixture.SampleAddress, events.Events[1].Transaction.ToAccount.Address);

            var kitties = new CryptokittiesService();
            var kitty = await kitties.GetKittyByIdAsync("1001");
            Assert.Equal(("1001", "Sir Whiskers", "CryptoKitties"), (kitty.TokenId, kitty.Name, kitty.AssetContract.Name));
            Assert.Equal(13, kitty.Traits.Count);
            // Kitty lookups are cached per id like assets: the same object until ClearCache for
            // that id forces a fresh one.
            Assert.Same(kitty, await kitties.GetKittyByIdAsync("1001"));
            kitties.ClearCache("1001");
            Assert.NotSame(kitty, await kitties.GetKittyByIdAsync("1001"));
        }

        [Fact]
        public void NewsFeedKeepsLastThirtyDaysNewestFirst()
        {
            // The feed is read as soon as the object is constructed; the server's items are cut to
            // the five within the last 30 days, newest first.
            var items = new NewsFeed().NewsItems;
            Assert.Equal(5, items.Count);
            Assert.Equal("OpenSea NFT volume rises again", items[0].Title.Text);
            Assert.Equal(items.OrderByDescending(i => i.PublishDate), items);
            Assert.All(items, i => Assert.True(i.PublishDate > DateTimeOffset.Now.AddDays(-30)));
        }

        [Fact]
        public async Task GetAssetsWithWrongKeyThrows401()
        {
            var keyed = StandInServer.Start(0, "another-key");
            try
            {
                ServerFixture.PointLibraryAt(StandInServer.BaseUrl(keyed));
                var error = await Assert.ThrowsAsync<HttpRequestException>(() => new OpenSeaService().GetAssets(new Source { EthKey = ServerFixture.SampleAddress }, 0));
                // The refused key surfaces as an HttpRequestException whose StatusCode is 401,
                // rather than as an empty result.
                Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
            }
            finally
            {
                ServerFixture.PointLibraryAt(Fixture.BaseUrl);
                await keyed.StopAsync();
            }
        }
    }
}
