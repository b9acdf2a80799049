// Wallet settings, the collection and the asset pages, driven through the app as the host drives it.
using GalleryApp;
using GalleryApp.Views;
using GalleryApp.ViewModels;
using GalleryApp.Views.DetailPages;
using GalleryHost;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using GoogleCast;
using Microsoft.AppCenter.Analytics;
using OpenSeaServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static GalleryTests.AppHarness;

namespace GalleryTests
{
    /// <summary>
    /// Shares ServerFixture with the other Server classes; xUnit runs the classes of one collection
    /// one after another, which matters because these tests repoint the library's static URLs and
    /// add to static lists.
    /// </summary>
    [Collection("Server")]
    public class JobTests
    {
        /// <summary>
        /// Supplies BaseUrl, from which the expected media links are built.
        /// </summary>
        private readonly ServerFixture Fixture;

        public JobTests(ServerFixture fixture)
        {
            Fixture = fixture;
        }

        // Opens the named asset of the shown page's collection and gives the page it leads to.
        private static Page Open(AppHarness harness, string name)
        {
            var view = Find<CollectionView>(harness.Shown);
            // Items appear in RealizedItems only once loaded, so the test waits through Until for
            // one bound to an asset of that name; the name is the failure message.
            Assert.True(Until(() => view.RealizedItems.Any(i => (i.BindingContext as IAsset)?.Name == name)), name);
            // Setting SelectedItem is what opens the detail page, so harness.Shown is read after
            // it.
            view.SelectedItem = view.RealizedItems.Select(i => i.BindingContext).OfType<IAsset>().First(a => a.Name == name);
            return harness.Shown;
        }

        /// <summary>
        /// The explicit cast throws if a realized item is bound to anything but an asset.
        /// </summary>
        private static string[] Names(ItemsView view) => view.RealizedItems.Select(i => ((IAsset)i.BindingContext).Name).ToArray();

        [Fact]
        public void WalletSettingsRefuseBadAddressesThenSaveAndReloadTheCollection()
        {
            using var harness = new AppHarness();
            var shell = (Shell)harness.App.MainPage;
            Button(harness.Shown, "Go To Wallet").SendClicked();
            var settings = Assert.IsType<SettingsPage>(harness.Shown);
            var address = Find<Entry>(settings);
            var done = settings.ToolbarItems.Single(t => t.Text == "Done");
            // Moving the first shell section off its first tab lets the later check show that
            // saving returns to the collection tab.
            shell.Items[0].CurrentItem = shell.Items[0].Items[2];

            // null and whitespace both get the missing-address message, a .eth name gets its own
            // message, and after all three the settings page is still shown.
            address.Text = null;
            done.Activate();
            address.Text = "  ";
            done.Activate();
            address.Text = "vitalik.eth";
            done.Activate();
            Assert.Equal(new[] { "Error: You must specify an Ethereum address", "Error: You must specify an Ethereum address", "Error: We do not currently support .eth style addresses" }, harness.Alerts.Where(a => a.StartsWith("Error")));
            Assert.Same(settings, harness.Shown);

            Assert.Contains(All<Label>(settings), l => l.Text == "1.0.0");
            Assert.Contains(All<Label>(settings), l => l.Text == "1");
            string media = Fixture.BaseUrl + "/media/night-pier.jpg";
            // Counts server requests for the one media file, so it tells a fetch from a cache hit.
            int Loads() => StandInServer.Requests.Count(r => r.StartsWith("/media/night-pier.jpg"));
            int before = Loads();
            var first = new FFImageLoading.Forms.CachedImage();
            bool loaded = false;
            first.Success += (s, e) => loaded = true;
            first.Source = media;
            Assert.True(Until(() => loaded));
            // A second image with the same source must be served from cache: the count is checked
            // at once and shows only the one extra request.
            new FFImageLoading.Forms.CachedImage().Source = media;
            Assert.Equal(before + 1, Loads());
            Button(settings, "Clear Cache").SendClicked();
            // After Clear Cache the same source is fetched again, making two requests in all.
            new FFImageLoading.Forms.CachedImage().Source = media;
            Assert.True(Until(() => Loads() == before + 2));

            // The sample button fills the entry with SampleAddress; Done then saves it, shows the
            // collection on the first tab with twenty items and stores the address under the
            // UserAddress preference.
            Button(settings, "View Sample Collection").SendClicked();
            Assert.Equal(ServerFixture.SampleAddress, address.Text);
            done.Activate();
            var collection = Assert.IsType<CollectionPage>(harness.Shown);
            Assert.Same(shell.Items[0].Items[0], shell.Items[0].CurrentItem);
            Assert.True(Until(() => Find<CollectionView>(collection).RealizedItems.Count == 20));
            Assert.Equal(ServerFixture.SampleAddress, Preferences.Get("UserAddress", ""));
            // Reopening settings from the shell menu gives back the same page instance, and Done
            // with the address unchanged returns to the same collection page.
            shell.Items.OfType<MenuShellItem>().Single(m => m.Title == "Wallet Settings").MenuItem.Activate();
            Assert.Same(settings, harness.Shown);
            done.Activate();
            Assert.Same(collection, harness.Shown);
            // Blanking the static source and building a new App shows that the constructor reads
            // the saved address back from preferences.
            App.MySource.EthKey = "";
            _ = new App();
            Assert.Equal(ServerFixture.SampleAddress, App.MySource.EthKey);
        }

        [Fact]
        public async Task CollectionPagesRefreshesAndAlertsOnServerErrors()
        {
            using var harness = new AppHarness(ServerFixture.SampleAddress);
            var page = harness.Shown;
            var view = Find<CollectionView>(page);
            Button prev = Button(page, "Prev"), next = Button(page, "Next");
            // The page number label is the third child of the layout holding Prev.
            var pageNumber = (Label)((StackLayout)prev.Parent).Children[2];
            Assert.True(Until(() => view.RealizedItems.Count == 20));
            Assert.Equal((false, true, "0"), (prev.IsEnabled, next.IsEnabled, pageNumber.Text));

            // With 26 assets at 20 per page, page 1 holds the last 6; Harbour Dawn, first in
            // ascending order, comes last here, so the page is in descending order.
            next.SendClicked();
            Assert.True(Until(() => view.RealizedItems.Count == 6));
            Assert.Equal((true, false, "1"), (prev.IsEnabled, next.IsEnabled, pageNumber.Text));
            Assert.Equal("Harbour Dawn", Names(view).Last());

            var refresh = Find<RefreshView>(page);
            int requests = StandInServer.Requests.Count;
            // Setting IsRefreshing starts a reload; the new requests must ask for the owner's
            // assets again.
            refresh.IsRefreshing = true;
            Assert.True(Until(() => !refresh.IsRefreshing));
            Assert.Contains(StandInServer.Requests.Skip(requests), r => r.Contains("owner=" + ServerFixture.SampleAddress));

            // A server started with another key refuses the library's requests with 401, as
            // LibraryTests checks, which should give the contacting alert.
            var keyed = StandInServer.Start(0, "another-key");
            try
            {
                ServerFixture.PointLibraryAt(StandInServer.BaseUrl(keyed));
                refresh.IsRefreshing = true;
                Assert.True(Until(() => harness.Alerts.Any(a => a.StartsWith("Error: Trouble contacting OpenSea")) && !refresh.IsRefreshing));
                // Port 1 on the loopback address serves as a place the request cannot reach, so
                // the internet alert is expected.
                ServerFixture.PointLibraryAt("http://127.0.0.1:1");
                refresh.IsRefreshing = true;
                Assert.True(Until(() => harness.Alerts.Any(a => a.StartsWith("Error: Internet not available")) && !refresh.IsRefreshing));
                // Pointing the API at the news feed path returns data that is not asset data,
                // giving the reading alert; this last case does not wait for IsRefreshing to
                // clear.
                ServerFixture.PointLibraryAt(Fixture.BaseUrl + "/rss/search?q=");
                refresh.IsRefreshing = true;
                Assert.True(Until(() => harness.Alerts.Any(a => a.StartsWith("Error: Trouble reading the data from OpenSea"))));
            }
            finally
            {
                // Restored whatever happens, since later tests share the static URL; the keyed
                // server is stopped as well.
                ServerFixture.PointLibraryAt(Fixture.BaseUrl);
                await keyed.StopAsync();
            }
            // The failed refreshes leave the six items of page 1 in place.
            Assert.Equal(6, view.RealizedItems.Count);
        }

        private static void Tap(Page page)
        {
            // Takes the first view, in the order All gives, carrying any recognizer, and assumes
            // its first one is a tap recognizer; the cast throws otherwise.
            var tapped = All<View>(page).First(v => v.GestureRecognizers.Count > 0);
            ((TapGestureRecognizer)tapped.GestureRecognizers[0]).SendTapped(tapped);
        }

        [Fact]
        public async Task EachKindOpensItsDetailPageWhoseButtonsWork()
        {
            using var harness = new AppHarness(ServerFixture.SampleAddress);
            string media = Fixture.BaseUrl + "/media/";

            // Each asset name leads to a different detail page type; each block pops the viewer
            // and then the detail page so the next Open starts again from the collection page.
            var image = Assert.IsType<ImageDetailPage>(Open(harness, "Fog Bank"));
            Button(image, "View On Open Sea").SendClicked();
            Button(image, "Share").SendClicked();
            // harness.Requests records the browser and share calls in order, with the same asset
            // link in both.
            Assert.Equal(new[] { "Browser: https://opensea.io/assets/0x5eaf0a3b1c2d4e6f708192a3b4c5d6e7f8091a2b/7", "Share: Share Web Link https://opensea.io/assets/0x5eaf0a3b1c2d4e6f708192a3b4c5d6e7f8091a2b/7" }, harness.Requests);
            Button(image, "Zoom Image").SendClicked();
            // Zoom shows the asset's media link on the test server in an ImageViewerPage.
            Assert.Equal("Uri: " + media + "fog-bank.png", Find<FFImageLoading.Forms.CachedImage>(Assert.IsType<ImageViewerPage>(harness.Shown)).Source.ToString());
            await harness.Shown.Navigation.PopAsync();
            await image.Navigation.PopAsync();

            var svg = Assert.IsType<SvgDetailPage>(Open(harness, "Fern"));
            // The SVG page is checked by tapping its image, which opens the same viewer.
            Tap(svg);
            Assert.IsType<ImageViewerPage>(harness.Shown);
            await harness.Shown.Navigation.PopAsync();
            await svg.Navigation.PopAsync();

            var audio = Assert.IsType<AudioDetailPage>(Open(harness, "Loop Three"));
            Button(audio, "Listen to Audio").SendClicked();
            // Audio and video pages show the media link in a WebView on their own viewer pages.
            Assert.Equal("Url: " + media + "loop-three.mp3", Find<WebView>(Assert.IsType<AudioViewerPage>(harness.Shown)).Source.ToString());
            await harness.Shown.Navigation.PopAsync();
            await audio.Navigation.PopAsync();

            var video = Assert.IsType<VideoDetailPage>(Open(harness, "Traffic"));
            Button(video, "Watch Video").SendClicked();
            Assert.Equal("Url: " + media + "traffic.mp4", Find<WebView>(Assert.IsType<VideoViewerPage>(harness.Shown)).Source.ToString());
            await harness.Shown.Navigation.PopAsync();
            await video.Navigation.PopAsync();

            var kitty = Assert.IsType<CryptokittiesDetailPage>(Open(harness, "Sir Whiskers"));
            Button(kitty, "View On cryptokitties").SendClicked();
            // The cryptokitties link ends with the token id, 1001 for Sir Whiskers.
            Assert.Equal("Browser: https://www.cryptokitties.co/kitty/1001", harness.Requests.Last());
            Tap(kitty);
            Assert.IsType<ImageViewerPage>(harness.Shown);
        }

        [Fact]
        public async Task EventsAreNumberedTitleCasedAndReloadedAndTraitsSorted()
        {
            using var harness = new AppHarness(ServerFixture.SampleAddress);
            var kitty = Open(harness, "Sir Whiskers");
            // Traits shows 13 entries sorted by trait type with the default string comparison,
            // plus the kitty's name as a label.
            Button(kitty, "Traits").SendClicked();
            var traits = Assert.IsType<TraitsPage>(harness.Shown);
            var types = Find<CollectionView>(traits).RealizedItems.Select(i => ((Trait)i.BindingContext).TraitType).ToList();
            Assert.Equal(13, types.Count);
            Assert.Equal(types.OrderBy(t => t), types);
            Assert.Contains(All<Label>(traits), l => l.Text == "Sir Whiskers");
            await traits.Navigation.PopAsync();
            await kitty.Navigation.PopAsync();

            // Harbour Dawn is on page 1, so Next comes before Open.
            Button(harness.Shown, "Next").SendClicked();
            var detail = Open(harness, "Harbour Dawn");
            Button(detail, "Events").SendClicked();
            var list = Find<ListView>(Assert.IsType<EventsDetailPage>(harness.Shown));
            string Events() => string.Join(", ", list.RealizedItems.Select(c => (Event)c.BindingContext).Select(e => $"{e.EventNumber} {e.EventType}"));
            Assert.True(Until(() => list.RealizedItems.Count == 3));
            // The service returns lower-case types created, successful, transfer; the page numbers
            // them from 1 and capitalises them.
            Assert.Equal("1 Created, 2 Successful, 3 Transfer", Events());

            int requests = StandInServer.Requests.Count;
            // A pull to refresh fetches the events again and must end with the same three,
            // numbered from 1 again rather than continuing from 4.
            list.BeginRefresh();
            Assert.True(Until(() => !list.IsRefreshing && list.RealizedItems.Count == 3));
            Assert.Equal("1 Created, 2 Successful, 3 Transfer", Events());
            Assert.Contains(StandInServer.Requests.Skip(requests), r => r.StartsWith("/api/v1/events"));

            // on the host's UI thread: the first load lands there, and a reload that cannot reach the server ends, with an alert
            await harness.Shown.Navigation.PopAsync();
            // Installing UiContext as both the current SynchronizationContext and
            // Device.MainThread lets the test check which thread the events page updates on.
            var ui = new UiContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            Device.MainThread = ui;
            try
            {
                Button(detail, "Events").SendClicked();
                var threads = new List<int>();
                ((EventsDetailViewModel)harness.Shown.BindingContext).Events.CollectionChanged += (s, e) => threads.Add(Environment.CurrentManagedThreadId);
                ui.Pump(() => true);
                Assert.Equal(Enumerable.Repeat(Environment.CurrentManagedThreadId, 3), threads);

                // The reload cannot reach the server; once pumped, the list must have stopped
                // refreshing and the events alert must be shown.
                ServerFixture.PointLibraryAt("http://127.0.0.1:1");
                var reload = Find<ListView>(harness.Shown);
                reload.BeginRefresh();
                ui.Pump(() => true);
                Assert.False(reload.IsRefreshing);
                Assert.Contains("Error: Trouble getting the events from OpenSea.  Please try again later.", harness.Alerts);
            }
            finally
            {
                // Undone in finally so later tests run without the UI context and against the
                // shared server.
                Device.MainThread = null;
                SynchronizationContext.SetSynchronizationContext(previous);
                ServerFixture.PointLibraryAt(Fixture.BaseUrl);
            }
        }

        [Fact]
        public void CastIsEnabledByAReceiverAndLoadsTheOriginalImage()
        {
            using var harness = new AppHarness(ServerFixture.SampleAddress);
            var plain = Open(harness, "Fog Bank");
            // With no receiver known the Cast item is disabled.
            Assert.False(plain.ToolbarItems.Single(t => t.Text == "Cast").IsEnabled);
            plain.Navigation.PopAsync();

            var receiver = new Receiver { FriendlyName = "Den TV", Id = "den" };
            string loaded = null;
            void OnLoaded(string text) => loaded = text;
            int casts = Analytics.Events.Count(e => e == "Chromecasting Something");
            // Receivers and Sender.Loaded are static, so both are undone in finally; the page is
            // opened again after the receiver is added so Cast can be enabled.
            DeviceLocator.Receivers.Add(receiver);
            Sender.Loaded += OnLoaded;
            try
            {
                var page = Open(harness, "Fog Bank");
                var cast = page.ToolbarItems.Single(t => t.Text == "Cast");
                Assert.True(cast.IsEnabled);
                cast.Activate();
                var selector = Assert.IsType<OutputSelectorPage>(harness.Shown);
                var outputs = Find<CollectionView>(selector);
                // The selector lists the single receiver by its FriendlyName.
                Assert.Equal("Den TV", Find<Label>(outputs.RealizedItems.Single()).Text);
                outputs.SelectedItem = receiver;
                selector.ToolbarItems.Single(t => t.Text == "Done").Activate();

                Assert.True(Until(() => loaded != null));
                // Loaded reports the receiver name, the original media link and the asset's MIME
                // type; afterwards the detail page is shown again and one more analytics event is
                // counted.
                Assert.Equal($"Cast to Den TV: {Fixture.BaseUrl}/media/fog-bank.png ({((ChromecastablePage)page).ViewModel.Asset.MimeType})", loaded);
                Assert.Same(page, harness.Shown);
                Assert.True(Until(() => Analytics.Events.Count(e => e == "Chromecasting Something") == casts + 1));
            }
            finally
            {
                DeviceLocator.Receivers.Remove(receiver);
                Sender.Loaded -= OnLoaded;
            }
        }
    }
}
