/*
 * Lets the user pick a Chromecast receiver from a collection view whose items come from
 * OutputSelectorViewModel, then reports the pick through OutputChosen when the done button is
 * tapped.
 */
using System;

using Xamarin.Forms;
using GoogleCast;
using Xamarin.Forms.Xaml;
using GalleryApp.ViewModels;
using NLog;

namespace GalleryApp.Views
{
    public partial class OutputSelectorPage : ContentPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public class OutputSelectionArgs : EventArgs
        {
            public Receiver Chromecast { get; set; }
        }

        /// <summary>
        /// Handlers receive plain EventArgs and must cast to OutputSelectionArgs to read the chosen
        /// receiver.
        /// </summary>
        public event EventHandler OutputChosen;

        protected virtual void OnOutputChosen(OutputSelectionArgs e)
        {
            OutputChosen?.Invoke(this, e);
        }


        public OutputSelectorPage()
        {
            Logger.Info("OutputSelectorPage constructor called");
            InitializeComponent();
            BindingContext = new OutputSelectorViewModel();
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
        }



        private void DoneButton_Clicked(object sender, EventArgs e)
        {
            // The as-cast gives null when nothing is selected, so subscribers can get a null
            // Chromecast.
            OnOutputChosen(new OutputSelectionArgs
            {
                Chromecast = OutputsCollectionView.SelectedItem as Receiver,
            });
        }
    }
}
