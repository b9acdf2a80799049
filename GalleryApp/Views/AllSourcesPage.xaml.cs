/*
 * Lists sources bound to an AllSourcesViewModel; tapping one opens a SourcePage paged over that
 * source, then clears the selection.
 */
using System;

using Xamarin.Forms;
using GalleryApp.ViewModels;
using GalleryLib.Models;
using Xamarin.Forms.Xaml;
using NLog;

namespace GalleryApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllSourcesPage : ContentPage{
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public AllSourcesPage (){
            Logger.Info("AllSourcesPage constructor called");
            // Set before InitializeComponent so the bindings it creates already find the view
            // model.
            BindingContext = new AllSourcesViewModel();
            InitializeComponent ();
        }
        public async void OnItemSelected(object sender, SelectionChangedEventArgs args){
            Logger.Info("AllSourcesPage.OnItemSelected");
            if (args.CurrentSelection.Count > 0){ // source is selected
                Source s = args.CurrentSelection[0] as Source;
                if (s != null)
                {
                    await Navigation.PushAsync(new SourcePage(new PageableViewModel(s)));
                    // Clearing re-raises SelectionChanged with an empty selection, which the Count
                    // check ignores, and lets the same source be tapped again.
                    AllSourcesCollectionView.SelectedItem = null;
                }
            }
        }
    }
}
