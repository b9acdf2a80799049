// Starts App as the host does, on an app-data folder of its own, and answers and records its dialogs and requests.
using GalleryApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleryTests
{
    /// <summary>
    /// Builds a fresh App per test and hooks its dialogs and requests into plain lists. Dispose
    /// only unhooks; App itself is left as is.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        /// <param name="address">A wallet address saved before the start, as a previous run would have left it.</param>
        public AppHarness(string address = null)
        {
            // Set before the saved address and before App exists, so both use this run's folder
            // rather than one shared with other runs.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            if (address != null)
                Xamarin.Essentials.Preferences.Set("UserAddress", address);
            // Tests may switch this to Android briefly and must set it back to this value.
            Device.RuntimePlatform = "Tests";
            Device.Idiom = TargetIdiom.Phone;
            // Alerts are recorded as "Title: Message", the form tests match on, and answered with
            // whatever Answer holds at that moment.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert.Title + ": " + alert.Message);
                alert.SetResult(Answer);
            });
            Acr.UserDialogs.UserDialogs.Ask = (title, message, ok, cancel) =>
            {
                Alerts.Add(title + ": " + message);
                return Task.FromResult(Answer);
            };
            // The event is static, so Dispose must remove this handler, or later tests would also
            // record into this harness.
            Xamarin.Essentials.Platform.Requested += Requests.Add;
            // Holds only the latest title; tests wait for it to return to null to know loading has
            // finished.
            Acr.UserDialogs.UserDialogs.Loading = title => Loading = title;
            App = new App();
            // Started only after every hook is in place, so dialogs raised at start-up are
            // recorded too.
            App.SendStart();
        }

        public App App { get; }
        public List<string> Alerts { get; } = new List<string>();
        public List<string> Requests { get; } = new List<string>();
        public bool Answer { get; set; } = true;
        public string Loading { get; private set; }
        public Page Shown => App.ShownPage;

        /// <summary>Waits (up to five seconds) for the app's async work to make the condition true.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // Returns false on timeout rather than throwing; callers wrap it in Assert.True.
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Task.Delay(10).Wait();
            }
            return true;
        }

        /// <summary>The elements of type T under root (root included), depth first.</summary>
        public static IEnumerable<T> All<T>(Element root) where T : Element
        {
            if (root is T match)
                yield return match;
            // A snapshot of the children, so changes to the tree during a long walk don't break
            // the enumeration.
            foreach (var child in root.LogicalChildren.ToList())
                foreach (var found in All<T>(child))
                    yield return found;
        }

        /// <summary>
        /// Throws when nothing matches, which fails the test at the lookup.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> condition = null) where T : Element =>
            All<T>(root).First(e => condition == null || condition(e));

        public static Button Button(Element root, string text) => Find<Button>(root, b => b.Text == text);

        public void Dispose()
        {
            Xamarin.Essentials.Platform.Requested -= Requests.Add;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }
    }
}
