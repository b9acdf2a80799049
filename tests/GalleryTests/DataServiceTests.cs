/*
 * Drives DataService against a database file in a new temporary folder. Galleries are saved and
 * later saved again as updates, listed by name, and read back through the stored colour and flag
 * columns. Gallery assets are replaced for each gallery, and deleting them for one gallery leaves
 * the other gallery's assets in place.
 */
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GalleryLib.Services;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace GalleryTests
{
    public class DataServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets a database
        /// file of its own.
        /// </summary>
        private readonly DataService Data = new DataService(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Galleries.db3"));

        /// <summary>
        /// The contract address is derived from the token id, e.g. "3" gives "0xc3", which the
        /// asset test reads back.
        /// </summary>
        private static ImageAsset Asset(string tokenId) => new ImageAsset { TokenId = tokenId, AssetContract = new AssetContract { Address = "0xc" + tokenId } };

        [Fact]
        public async Task GalleriesAreSavedListedByNameUpdatedAndDeleted()
        {
            var zoo = new Gallery { Name = "Zoo", BackgroundColor = Color.FromHex("#FF8800"), ShowName = true };
            var art = new Gallery { Name = "Art" };
            int zooId = await Data.SaveGallery(zoo);
            int artId = await Data.SaveGallery(art);
            zoo.Name = "Birds";
            // Saving a gallery that was already saved returns the same id, so the rename is an
            // update and not a second row.
            Assert.Equal(zooId, await Data.SaveGallery(zoo));

            // The list comes back sorted by name: Art precedes Birds even though the Zoo gallery
            // was saved first.
            Assert.Equal(new[] { "Art", "Birds" }, (await Data.GetGalleries()).Select(g => g.Name));
            var stored = await Data.GetGallery(zooId);
            // The colour is stored as an ARGB hex string, so "#FF8800" is read back with an opaque
            // alpha as "#FFFF8800".
            Assert.Equal("#FFFF8800", stored.ActualBackgroundColor);
            Assert.Equal(Color.FromHex("#FF8800"), stored.BackgroundColor);
            // ShowName true is stored as 1. A gallery saved with no colour and no flag reads back
            // as White and 0.
            Assert.Equal(1, stored.ActualShowName);
            Assert.True(stored.ShowName);
            var plain = await Data.GetGallery(artId);
            Assert.Equal(Color.White, plain.BackgroundColor);
            Assert.Equal(0, plain.ActualShowName);

            await Data.DeleteGalleryAsync(art);

            Assert.Equal(new[] { "Birds" }, (await Data.GetGalleries()).Select(g => g.Name));
        }

        [Fact]
        public async Task GalleryAssetsAreReplacedListedAndDeleted()
        {
            var gallery = new Gallery { Name = "Mine" };
            var other = new Gallery { Name = "Other" };
            await Data.SaveGallery(gallery);
            await Data.SaveGallery(other);
            await Data.SaveGalleryAssets(other, new List<object> { Asset("9") });
            await Data.SaveGalleryAssets(gallery, new List<object> { Asset("1"), Asset("2") });

            // Saving one asset for a gallery that held two returns 1 and leaves only that asset,
            // so the save replaces the gallery's assets and does not add to them.
            Assert.Equal(1, await Data.SaveGalleryAssets(gallery, new List<object> { Asset("3") }));
            var stored = Assert.Single(await Data.GetGalleryAssets(gallery.Id));
            Assert.Equal(("3", "0xc3"), (stored.AssetId, stored.AssetContractAddresses));

            await Data.DeleteGalleryAssets(gallery.Id);

            Assert.Empty(await Data.GetGalleryAssets(gallery.Id));
            // Deleting by gallery id leaves the other gallery's asset alone.
            Assert.Single(await Data.GetGalleryAssets(other.Id));
        }
    }
}
