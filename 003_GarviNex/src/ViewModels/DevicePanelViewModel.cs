/*
 * Navigation entry labelled "Devices" that owns a device list view model. Clicking it asks
 * MainViewModel to switch to the view registered under the name "DevicePanelViewModel".
 */
using AlvoTro.Keybinding;
using AlvoTro.SCXML;
using ReactiveUI;

namespace GarviNex.ViewModels
{
    public class DevicePanelViewModel : NavigationViewModelBase
    {
        private DeviceListViewModel _deviceListViewModel;
        private const string NAVIGATION_NAME = "Devices";

        public DevicePanelViewModel(AlvoTro.Platform.IPlatform platform) : base (platform, NAVIGATION_NAME)
        {
            this._deviceListViewModel = new DeviceListViewModel(platform);
            _navClick = () =>
            {
                // The view is requested by its name string, so that string must match the name the
                // main view model uses to switch views.
                MainViewModel.RequestView(this, new RequestViewChangeArgs("DevicePanelViewModel"));
            };
        }

        public DeviceListViewModel DeviceListViewModel
        {
            get => _deviceListViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref _deviceListViewModel, value);
            }
        }
    }
}
