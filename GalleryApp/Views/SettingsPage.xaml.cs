/*
 * Settings page where the user enters an address and saves it. The Done toolbar item runs the save
 * handler, which validates the entry text. If the text changed since the last save, the handler
 * clears the disk image cache, stores the trimmed address in Preferences and App.MySource.EthKey,
 * closes the modal, returns the shell to its first item and sends "Refresh" through
 * MessagingCenter. Preset buttons fill the entry, which marks the page changed through
 * TextChanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using System.ComponentModel;
using GalleryApp.ViewModels;
using NLog;

namespace GalleryApp.Views
{
	[DesignTimeVisible(false)]
	public partial class SettingsPage : ContentPage
	{

		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Set by any text change in TxtAddress, including the preset buttons' assignments, and
		/// cleared only after a successful save.
		/// </summary>
		private bool somethingChanged = false;

		public event EventHandler UserSaved;

		public SettingsPage ()
		{
			Logger.Info("SettingsPage constructor called");
			InitializeComponent ();
			On<iOS>().SetUseSafeArea(true);

            // The Command calls the async void handler without awaiting it.
            this.ToolbarItems.Add(new ToolbarItem
			{
				Text = "Done",
				Command = new Command(() => this.SaveButton_ClickedAsync(this, EventArgs.Empty))
			});
		}
        protected virtual void OnUserSaved(EventArgs e)
        {
            UserSaved?.Invoke(this, e);
        }

        async void SaveButton_ClickedAsync(object sender, EventArgs e)
		{
			Logger.Info("SettingsPage.SaveButton_ClickedAsync");
			// Checks run in order: blank, then ending in .eth (case-insensitive through ToLower),
			// then changed. A failed check shows an alert and leaves the page open.
			if(string.IsNullOrWhiteSpace(TxtAddress.Text)) {
				await DisplayAlert("Error", "You must specify an Ethereum address", "Ok");
			}else if(TxtAddress.Text.ToLower().EndsWith(".eth")) {
				await DisplayAlert("Error", "We do not currently support .eth style addresses", "Ok");
			}else if (somethingChanged) {
				await FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.Disk);
				string userAddress = TxtAddress.Text.Trim();
				Preferences.Set("UserAddress", userAddress);
				App.MySource.EthKey = userAddress;

				// The modal is popped before the flyout and current item are reset, and the
				// Refresh message is sent last.
				await Shell.Current.Navigation.PopModalAsync();
				Shell.Current.FlyoutIsPresented = false;
				Shell.Current.CurrentItem = Shell.Current.Items[0].Items[0];
				// Cleared so that a later Done with no edits only closes the page.
				somethingChanged = false;
				MessagingCenter.Send<SettingsPage>(this, "Refresh");
			}else {
				// No edits: the page closes without clearing the cache or writing preferences.
				await Shell.Current.Navigation.PopModalAsync();
			}
		}

		private void TxtAddress_TextChanged(object sender, TextChangedEventArgs e)
		{
			somethingChanged = true;
		}

		private void resetButton_Clicked(object sender, EventArgs e)
		{
			// Assigning Text raises TextChanged, so somethingChanged becomes true.
			TxtAddress.Text = "0x0000000000000000000000000000000000000001";
		}

		private void svgButton_Clicked(object sender, EventArgs e)
		{
			TxtAddress.Text = "0x0000000000000000000000000000000000000002";
		}

		private void audioButton_Clicked(object sender, EventArgs e)
		{
			TxtAddress.Text = "0x0000000000000000000000000000000000000003";
		}

		private void videoButton_Clicked(object sender, EventArgs e)
		{
			TxtAddress.Text = "0x0000000000000000000000000000000000000004";
		}

		private void miscButton_Clicked(object sender, EventArgs e)
		{
			TxtAddress.Text = "0x0000000000000000000000000000000000000005";
		}

        async void clearButton_Clicked(object sender, System.EventArgs e)
        {
			// Clears only the disk image cache; the page stays open and preferences are not
			// changed.
			await FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.Disk);
        }
    }
}
