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
    public sealed class AppHarness : IDisposable
    {
        public AppHarness()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Device.RuntimePlatform = "Tests";
            Device.Idiom = TargetIdiom.Phone;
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
            Xamarin.Essentials.Platform.Requested += Requests.Add;
            App = new App();
            App.SendStart();
        }

        public App App { get; }
        public List<string> Alerts { get; } = new List<string>();
        public List<string> Requests { get; } = new List<string>();
        public bool Answer { get; set; } = true;
        public Page Shown => App.ShownPage;

        public void Dispose()
        {
            Xamarin.Essentials.Platform.Requested -= Requests.Add;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }
    }
}
