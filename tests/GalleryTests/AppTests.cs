/*
 * Checks that a freshly started App builds its shell tabs, its flyout menu and header, shows the
 * collection page with the start notice, and recolours the shell when the theme changes. It also
 * checks that the asset template selector and DetailPageFactory pick a template and a page from
 * the asset's class. Each test owns its harness through a using declaration, so Dispose removes
 * the harness's subscriptions before the next test starts.
 */
using GalleryApp;
using GalleryApp.Views;
using GalleryApp.Views.DetailPages;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GalleryTests
{
    /// <summary>
    /// Shares the xUnit collection named Server with GalleryJobTests, so tests from the two classes
    /// never run at the same time.
    /// </summary>
    [Collection("Server")]
    public class AppTests
    {
        [Fact]
        public void StartShowsShellAndFollowsSystemTheme()
        {
            using var harness = new AppHarness();
            var shell = (Shell)harness.App.MainPage;

            Assert.Equal(new[] { "Collection", "Galleries", "Market" }, shell.Items[0].Items.Select(s => s.Title));
            Assert.Equal(6, shell.Items.OfType<MenuShellItem>().Count());
            Assert.Equal("NFT Gallery", ((Label)shell.FlyoutHeader).Text);
            Assert.IsType<CollectionPage>(harness.Shown);
            // The harness records every alert, so this shows the start notice was raised during
            // start and answered with the default Answer of true.
            Assert.Contains(harness.Alerts, a => a.Contains("in no way associated with OpenSea"));
            Assert.Equal(Color.FromHex("#8DC63F"), shell.BackgroundColor);

            // The only change between the two colour checks is the theme, so the shell's
            // background follows RequestedTheme.
            harness.App.RequestedTheme = OSAppTheme.Dark;

            Assert.Equal(Color.Black, shell.BackgroundColor);
            // An App that is constructed but never sent Start has no content in its first tab, so
            // the CollectionPage seen above comes from the start step.
            Assert.Null(((Shell)new App().MainPage).Items[0].Items[0].Items[0].Content);
        }

        [Fact]
        public void TemplatesAndDetailPagesFollowTheAssetKind()
        {
            using var harness = new AppHarness();
            var resources = harness.App.Resources;
            var selector = (DataTemplateSelector)resources["assetDataTemplateSelector"];
            // Every asset gets a name, token id "1" and a contract address, so only its class
            // differs between cases.
            T Asset<T>() where T : BaseAsset, new() => new T { Name = typeof(T).Name, TokenId = "1", AssetContract = new AssetContract { Address = "0x1" } };
            var kitty = Asset<CryptokittiesAsset>();
            kitty.EyeColour = "coral";

            Assert.Same(resources["imageBorderTemplate"], selector.SelectTemplate(Asset<ImageAsset>(), null));
            Assert.Same(resources["svgBorderTemplate"], selector.SelectTemplate(Asset<SvgAsset>(), null));
            Assert.Same(resources["audioBorderTemplate"], selector.SelectTemplate(Asset<AudioAsset>(), null));
            Assert.Same(resources["videoBorderTemplate"], selector.SelectTemplate(Asset<VideoAsset>(), null));
            // The kitty uses the image template here, but it gets its own detail page below.
            Assert.Same(resources["imageBorderTemplate"], selector.SelectTemplate(kitty, null));

            Assert.IsType<ImageDetailPage>(DetailPageFactory.GetPageForAsset(Asset<ImageAsset>()));
            Assert.IsType<SvgDetailPage>(DetailPageFactory.GetPageForAsset(Asset<SvgAsset>()));
            Assert.IsType<AudioDetailPage>(DetailPageFactory.GetPageForAsset(Asset<AudioAsset>()));
            Assert.IsType<VideoDetailPage>(DetailPageFactory.GetPageForAsset(Asset<VideoAsset>()));
            Assert.IsType<CryptokittiesDetailPage>(DetailPageFactory.GetPageForAsset(kitty));
            // Assert.Throws matches the exact type, so a null asset must raise a plain Exception
            // and not a subclass.
            Assert.Throws<Exception>(() => DetailPageFactory.GetPageForAsset(null));
        }
    }
}
