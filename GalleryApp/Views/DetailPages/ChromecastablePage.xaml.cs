/*
 * Hosts pages that can cast media. Assigning ViewModel subscribes to its requests for an output
 * screen, then either starts a receiver search or toggles the cast toolbar, depending on whether
 * App.Devices holds any entries. A request pushes a selector page, and a chosen receiver pops that
 * page and is handed back to the view model.
 */
using GalleryApp.ViewModels;
using GoogleCast;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;

namespace GalleryApp.Views.DetailPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/DetailPages/ChromecastablePage.xaml")]
    public partial class ChromecastablePage : ContentPage
    {
        protected OutputSelectorPage OutputSelectorPage { get; set; }
        protected ChromecastableViewModel ChromecastViewModel {get; set;}

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ChromecastableViewModel ViewModel
        {
            get => ChromecastViewModel;
            // Output requests are hooked up only here, so the page reacts to them only after this
            // is assigned; a non-empty App.Devices skips the search and only toggles the toolbar
            // command.
            set
            {
                ChromecastViewModel = value;

                ViewModel.ShowOutputScreen += ViewModel_ShowOutputScreen;

                if (App.Devices.Count == 0)
                {
                    ViewModel.LookForCastReceivers();
                }
                else
                {
                    (ViewModel.ChromeCastCommand as ChromecastableViewModel.ChromecastToolbarCommand).ToggleToolbar();
                }
            }
        }

        public ChromecastablePage()
        {
            Logger.Info("ChromecastablePage constructor called");
            InitializeComponent();
        }

        private void ViewModel_ShowOutputScreen(object sender, EventArgs e)
        {
            // A new selector page is built for each request, and its OutputChosen event is the
            // only path back to this page.
            OutputSelectorPage = new OutputSelectorPage();
            OutputSelectorPage.OutputChosen += OutputSelectorPage_OutputChosen;
            Navigation.PushAsync(OutputSelectorPage);
        }

        private async void OutputSelectorPage_OutputChosen(object sender, EventArgs e)
        {
            // The selector is popped before the receiver is handed on, so the view model's work
            // runs with this page back on top.
            await Navigation.PopAsync();
            await OutputChosenAsync((e as OutputSelectorPage.OutputSelectionArgs).Chromecast);
        }

        public async Task OutputChosenAsync(Receiver cc)
        {
            await ViewModel.OutputScreenSelected(cc);
        }
    }
}
