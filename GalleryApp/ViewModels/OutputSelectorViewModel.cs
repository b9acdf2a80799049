/*
 * Lists the cast receivers the app has found by exposing App.Devices as Casters.
 */
using GalleryLib.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using GoogleCast;

namespace GalleryApp.ViewModels
{
    public class OutputSelectorViewModel : BaseViewModel
    {
        public ObservableCollection<IReceiver> Casters { get; set; } = new ObservableCollection<IReceiver>();
        public OutputSelectorViewModel()
        {
            Title = "Select Output Device";

            // The empty initial collection is replaced by the app-wide instance, so devices added
            // to App.Devices also appear here.
            Casters = App.Devices;
        }
    }
}
