using GalleryApp.Views;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GalleryTests
{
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
            Assert.Contains(harness.Alerts, a => a.Contains("in no way associated with OpenSea"));
            Assert.Equal(Color.FromHex("#8DC63F"), shell.BackgroundColor);

            harness.App.RequestedTheme = OSAppTheme.Dark;

            Assert.Equal(Color.Black, shell.BackgroundColor);
        }
    }
}
