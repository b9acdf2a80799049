// The market, custom galleries, flyout links and the storage permission, driven through the app as the host drives it.
using Amporis.Xamarin.Forms.ColorPicker;
using GalleryApp;
using GalleryApp.Views;
using GalleryApp.Views.DetailPages;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using MarcTron.Plugin.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static GalleryTests.AppHarness;

namespace GalleryTests
{
    [Collection("Server")]
    public class GalleryJobTests
    {
        /// <summary>
        /// Items are realized asynchronously as data loads. This waits up to Until's timeout for an
        /// item whose BindingContext matches, fails the test if none appears, and otherwise returns
        /// that element.
        /// </summary>
        private static Element Item(ItemsView view, Func<object, bool> match)
        {
            Assert.True(Until(() => view.RealizedItems.Any(i => match(i.BindingContext))));
            return view.RealizedItems.First(i => match(i.BindingContext));
        }

        /// <summary>
        /// Selecting an item is expected to push a page, so the page returned is whatever the
        /// harness shows after selection and not the list page.
        /// </summary>
        private static Page Select(AppHarness harness, Func<object, bool> match)
        {
            var view = Find<CollectionView>(harness.Shown);
            view.SelectedItem = Item(view, match).BindingContext;
            return harness.Shown;
        }

        [Fact]
        public async Task MarketListsSourcesOpensSitesAfterConfirmingAndShowsTokenSources()
        {
            using var harness = new AppHarness();
            var shell = (Shell)harness.App.MainPage;
            // The platform is set to Android only while the market tab is selected, so the ad view
            // built then is expected to carry the Android ad id checked below.
            Device.RuntimePlatform = Device.Android;
            shell.CurrentItem = shell.Items[0].Items[2];
            Device.RuntimePlatform = "Tests";
            var market = Assert.IsType<AllSourcesPage>(harness.Shown);
            Assert.Equal(10, Find<CollectionView>(market).RealizedItems.Count);
            // Each of the ten sources must have a description of its own.
            Assert.Equal(10, Find<CollectionView>(market).RealizedItems.Select(i => ((Source)i.BindingContext).Description).Distinct().Count());
            Assert.Equal(App.AndroidAdvertisingId, Find<MTAdView>(market).AdsId);

            var openSea = Assert.IsType<SourcePage>(Select(harness, s => ((Source)s).Name == "OpenSea"));
            // OpenSea offers the Metamask button but hides the browser button. Mintable is the
            // reverse.
            Assert.False(Button(openSea, "Open in Web Browser").IsVisible);
            // Declining the leaving notice must add no request. Only confirmed clicks reach the
            // recorded requests.
            harness.Answer = false;
            Button(openSea, "Open in Metamask").SendClicked();
            Assert.Contains(harness.Alerts, a => a.StartsWith("Information: You are now leaving"));
            Assert.Empty(harness.Requests);
            harness.Answer = true;
            Button(openSea, "Open in Metamask").SendClicked();
            Button(openSea, "Copy").SendClicked();
            await openSea.Navigation.PopAsync();
            var mintable = Select(harness, s => ((Source)s).Name == "Mintable");
            Assert.False(Button(mintable, "Open in Metamask").IsVisible);
            Button(mintable, "Open in Web Browser").SendClicked();
            // The list is in click order, and the declined first click contributes nothing, so
            // there are exactly three entries.
            Assert.Equal(new[] { "Browser: https://metamask.app.link/dapp/opensea.io", "Clipboard: ", "Browser: https://mintable.app" }, harness.Requests);
            await mintable.Navigation.PopAsync();

            var alex = Select(harness, s => ((Source)s).Name == "Alex Morgan");
            // A creator source loads its assets asynchronously. Twelve must appear before one of
            // them, an SVG, is opened.
            Assert.True(Until(() => Find<CollectionView>(alex).RealizedItems.Count == 12));
            Assert.IsType<SvgDetailPage>(Select(harness, a => ((IAsset)a).Name == "Sketch 693"));
        }

        [Fact]
        public async Task GalleryIsBuiltAcrossPagesSavedListedShownEditedAndDeleted()
        {
            // The wallet address is saved before start, as a previous run would leave it, so the
            // editor can list that wallet's assets.
            using var harness = new AppHarness(ServerFixture.SampleAddress);
            // The name is unique because galleries stored by App.DataService can outlast a single
            // test.
            string name = "Gallery " + Guid.NewGuid();
            // A second gallery whose name sorts after the new one gives the ordinal order check
            // below at least two names to compare.
            await App.DataService.SaveGallery(new Gallery { Name = "Zz " + name });
            var shell = (Shell)harness.App.MainPage;
            // The harness keeps the last loading title, so null means the loading indicator was
            // last hidden.
            Assert.True(Until(() => harness.Loading == null));
            shell.CurrentItem = shell.Items[0].Items[1];
            var galleries = Assert.IsType<GalleriesPage>(harness.Shown);
            galleries.ToolbarItems.Single(t => t.Text == "New").Activate();
            Assert.True(Until(() => harness.Shown is EditGalleryPage));
            var edit = Assert.IsType<EditGalleryPage>(harness.Shown);
            var save = edit.ToolbarItems.Single(t => t.Text == "Save");
            var assets = Find<CollectionView>(edit);

            // The first Save has no name and the second has no asset. Each raises its own error,
            // in that order.
            save.Activate();
            Find<Entry>(edit).Text = name;
            save.Activate();
            Assert.Equal(new[] { "Error: Name cannot be empty", "Error: Select at least one asset" }, harness.Alerts.Where(a => a.StartsWith("Error")));
            // Selections are made on two pages reached with Next and Prev. The check below shows
            // that a selection made on one page survives moving to the other.
            Item(assets, a => ((IAsset)a).Name == "Tide Pools");
            Assert.True(Until(() => harness.Loading == null));
            Button(edit, "Next").SendClicked();
            Assert.True(Until(() => harness.Loading == null));
            assets.SelectedItems.Add(Item(assets, a => ((IAsset)a).Name == "Night Pier").BindingContext);
            assets.SelectedItems.Add(Item(assets, a => ((IAsset)a).Name == "Harbour Dawn").BindingContext);
            Button(edit, "Prev").SendClicked();
            Assert.True(Until(() => harness.Loading == null));
            assets.SelectedItems.Add(Item(assets, a => ((IAsset)a).Name == "Tide Pools").BindingContext);
            Assert.Equal(new[] { "Harbour Dawn", "Night Pier", "Tide Pools" }, assets.SelectedItems.Select(a => ((IAsset)a).Name).OrderBy(n => n));
            var blue = Color.FromHex("#FF336699");
            // The colour dialog is replaced to return blue and is restored in finally, so later
            // tests do not inherit the stub.
            ColorPickerDialog.Ask = (title, colour) => Task.FromResult<Color?>(blue);
            try
            {
                Button(edit, "Edit").SendClicked();
            }
            finally
            {
                ColorPickerDialog.Ask = null;
            }
            save.Activate();

            Assert.True(Until(() => harness.Shown == galleries));
            var list = Find<CollectionView>(galleries);
            var item = Item(list, g => ((Gallery)g).Name == name);
            var gallery = (Gallery)item.BindingContext;
            var names = list.RealizedItems.Select(i => ((Gallery)i.BindingContext).Name).ToList();
            // The galleries list must already be in ordinal name order.
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
            Assert.Equal(blue, (await App.DataService.GetGallery(gallery.Id)).BackgroundColor);
            var saved = await App.DataService.GetGalleryAssets(gallery.Id);
            // The three picked assets are stored by token id, and all of them share one contract
            // address.
            Assert.Equal(new[] { "1", "6", "8" }, saved.Select(a => a.AssetId).OrderBy(i => i));
            Assert.Single(saved.Select(a => a.AssetContractAddresses).Distinct());

            list.SelectedItem = gallery;
            Assert.True(Until(() => harness.Shown is CustomGalleryPage));
            var carousel = Find<CarouselView>(harness.Shown);
            Assert.Equal(name, harness.Shown.Title);
            Assert.Equal(blue, harness.Shown.BackgroundColor);
            Assert.Equal(new[] { "Harbour Dawn", "Night Pier", "Tide Pools" }, carousel.RealizedItems.Select(i => ((IAsset)i.BindingContext).Name).OrderBy(n => n));
            // ShowName was never turned on, so the carousel's name labels stay hidden.
            Assert.Equal(new[] { false, false, false }, All<Label>(carousel).Select(l => l.IsVisible));
            await harness.Shown.Navigation.PopAsync();

            Button(item, "Edit").SendClicked();
            Assert.True(Until(() => harness.Shown is EditGalleryPage));
            var again = Find<CollectionView>(Assert.IsType<EditGalleryPage>(harness.Shown));
            Assert.True(Until(() => again.SelectedItems.Count > 0));
            // Reopening the editor marks only Tide Pools as selected, the asset on the page it
            // first shows, even though three were saved.
            Assert.Equal(new[] { "Tide Pools" }, again.SelectedItems.Select(a => ((IAsset)a).Name));
            await harness.Shown.Navigation.PopAsync();

            // Declining the delete prompt must keep the gallery. Accepting it removes the gallery
            // from the list and its assets from storage.
            harness.Answer = false;
            Button(item, "X").SendClicked();
            Assert.Contains("Galleries: Delete ths gallery?", harness.Alerts);
            harness.Answer = true;
            Button(item, "X").SendClicked();
            Assert.True(Until(() => !list.RealizedItems.Any(i => ((Gallery)i.BindingContext).Name == name)));
            Assert.Empty(await App.DataService.GetGalleryAssets(gallery.Id));
        }

        [Fact]
        public void FlyoutLinksOpenTheBrowserAndContactUsWarnsOnce()
        {
            using var harness = new AppHarness();
            var menu = ((Shell)harness.App.MainPage).Items.OfType<MenuShellItem>().ToDictionary(m => m.Title, m => m.MenuItem);
            // Contact Us is activated twice. Both activations open an email, but the support
            // notice is expected only once.
            foreach (var link in new[] { "How to Create NFTs", "How To Buy NFTs", "Visit Our Website", "Facebook Page", "Contact Us", "Contact Us" })
                menu[link].Activate();

            string email = "Email: to=info@maker-site.example; subject=NFT Gallery related message!; body=I am using NFT Gallery and would just like to say ...";
            Assert.Equal(new[] { "Browser: https://www.maker-site.example/creating-nfts/", "Browser: https://www.maker-site.example/buying-nfts/",
                "Browser: https://www.maker-site.example/nftgallery", "Browser: https://www.facebook.com/OpenSeaGallery/", email, email }, harness.Requests);
            Assert.Single(harness.Alerts, a => a.StartsWith("Information: We can only provide support regarding the app."));
        }

        [Fact]
        public async Task StoragePermissionIsAskedUntilGrantedThenRemembered()
        {
            using var harness = new AppHarness();
            int asked = 0;
            bool grant = false;
            // The stub counts each prompt and grants only the StorageWrite permission, and only
            // once grant is set.
            Platform.AskPermission = permission => Task.FromResult(++asked > 0 && permission == "StorageWrite" && grant);
            try
            {
                Assert.Equal(PermissionStatus.Denied, await App.CheckAndRequestStorageWritePermission());
                grant = true;
                Assert.Equal(PermissionStatus.Granted, await App.CheckAndRequestStorageWritePermission());
                Assert.Equal(PermissionStatus.Granted, await App.CheckAndRequestStorageWritePermission());
                // Two prompts for three checks: once granted, the permission is remembered and not
                // asked again.
                Assert.Equal(2, asked);
            }
            finally
            {
                // Clearing the hook keeps the stub from affecting later tests.
                Platform.AskPermission = null;
            }
        }
    }
}
