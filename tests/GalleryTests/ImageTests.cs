/*
 * Checks two image displays against assets fetched from the shared server: SvgImage painting an
 * SVG into its Skia canvas, and the detail page header sizing itself from the image's proportions.
 * Each test looks up an asset by name among the sample owner's first page, then inspects pixels or
 * layout.
 */
using FFImageLoading.Forms;
using GalleryApp;
using GalleryLib.Models;
using GalleryLib.Services;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using static GalleryLib.Services.OpenSeaService;

namespace GalleryTests
{
    [Collection("Server")]
    public class ImageTests
    {
        /// <summary>
        /// Reads only page 0 in ascending order, so the name must be among its first twenty assets;
        /// Single throws if the name is absent or repeated.
        /// </summary>
        private static async Task<GalleryLib.Models.Assets.IAsset> SampleAsset(string name)
        {
            var source = new Source { EthKey = ServerFixture.SampleAddress };
            return (await new OpenSeaService().GetAssets(source, 0, SortDirection.Ascending)).Single(a => a.Name == name);
        }

        [Fact]
        public async Task SvgImagePaintsTheServedSvgScaledToFitAndCentred()
        {
            var fern = await SampleAsset("Fern");
            var svgImage = new SvgImage();
            var canvas = (SKCanvasView)svgImage.Content;
            // Laying the canvas out first gives it a 300 by 150 area for the snapshots taken
            // below.
            canvas.Layout(new Rectangle(0, 0, 300, 150));

            svgImage.SvgSource = fern.ImageUrl;

            using var pixels = SkiaSharp.SKBitmap.FromImage(canvas.Snapshot);
            // The opaque points at x 110 and 190 and the transparent ones at 95 and 205 lie 40 and
            // 55 pixels either side of the centre x of 150, so the painting is centred and its
            // edges fall between them.
            Assert.Equal(255, pixels.GetPixel(110, 10).Alpha);
            Assert.Equal(255, pixels.GetPixel(190, 140).Alpha);
            Assert.Equal(0, pixels.GetPixel(95, 10).Alpha);
            Assert.Equal(0, pixels.GetPixel(205, 140).Alpha);

            // A source that fails to load must clear the earlier picture: the point that was
            // opaque is transparent afterwards.
            svgImage.SvgSource = new Uri(fern.ImageUrl, "missing.svg");

            using var cleared = SkiaSharp.SKBitmap.FromImage(canvas.Snapshot);
            Assert.Equal(0, cleared.GetPixel(110, 10).Alpha);
        }

        [Fact]
        public async Task DetailPageHeaderTakesTheServedImagesRatio()
        {
            var page = DetailPageFactory.GetPageForAsset(await SampleAsset("Lighthouse"));
            var image = (CachedImage)((StackLayout)((ScrollView)page.Content).Content).Children[0];
            page.Layout(new Rectangle(0, 0, 360, 640));

            // HeightRequest stays negative until the header knows the image size; the loop waits
            // up to 100 steps of 100 ms, ten seconds in all.
            for (var waited = 0; image.HeightRequest < 0 && waited < 100; waited++)
            {
                await Task.Delay(100);
            }

            // Height is width times 360/640: 202.5 at width 360 and 405 at 720, checked to three
            // decimal places; the second check runs right after the relayout, so the height must
            // follow the width without waiting.
            Assert.Equal(360 * 360 / 640.0, image.HeightRequest, 3);
            page.Layout(new Rectangle(0, 0, 720, 1280));
            Assert.Equal(720 * 360 / 640.0, image.HeightRequest, 3);
        }
    }
}
