/*
 * Holds one bindable Name for a device button label, raising change notification when it changes.
 */
using AlvoTro.Platform;
using ReactiveUI;

namespace GarviNex.ViewModels
{
    public class DeviceButtonLabelViewModel : ViewModelBase
    {
        string name = "";
        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }


        public DeviceButtonLabelViewModel(IPlatform platform) : base(platform)
        {
        }
    }
}
