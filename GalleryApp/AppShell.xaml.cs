/*
 * Handles the app's Shell menu: one item shows a shared settings page modally, several open web
 * pages in the system browser, and the contact item shows a one-time notice before opening a
 * pre-filled email draft. The settings page is one static instance, so each press shows the same
 * page object with its state.
 */
using System;
using System.Collections.Generic;

using GalleryApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GalleryApp
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Created once for the type and reused by every menu press, so page state persists between
        /// openings.
        /// </summary>
        public static SettingsPage          UserInfoPage { get; set; } = new SettingsPage();

        public AppShell()
        {
            InitializeComponent();
        }

        private async void MenuUser_Clicked(object sender, EventArgs e)
        {
            // A fresh NavigationPage wraps the reused page each time, giving the modal its own
            // navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(UserInfoPage));
        }

        private async void MenuWebsite_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.maker-site.example/nftgallery", BrowserLaunchMode.External);
        }

        private async void MenuCreate_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.maker-site.example/creating-nfts/", BrowserLaunchMode.External);
        }

        private async void MenuPurchase_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.maker-site.example/buying-nfts/", BrowserLaunchMode.External);
        }

        private async void MenuContact_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The flag persists across launches and is set only after the alert is dismissed,
                // so the notice appears once per install.
                if (!Preferences.Get("EmailWarningShown", false))
                {
                    await UserDialogs.Instance.AlertAsync("We can only provide support regarding the app.  If you have problems with accounts, wallets and transactions then we cannot help, as it is nothing to do with us.", "Information");
                    Preferences.Set("EmailWarningShown", true);
                }

                var message = new EmailMessage
                {
                    Subject = "NFT Gallery related message!",
                    Body = "I am using NFT Gallery and would just like to say ...",
                    To = new List<string>() { "info@maker-site.example" }
                };
                // Failures here, including devices without email support, are caught below and
                // ignored, so the press then does nothing.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }

        private async void MenuFbook_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.facebook.com/OpenSeaGallery/", BrowserLaunchMode.External);
        }
    }
}
