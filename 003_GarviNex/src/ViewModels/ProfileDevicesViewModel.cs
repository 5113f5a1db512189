/*
 * Presents one device instance as a row in a profile's device list. It turns the device's type,
 * detection state and instance into an icon, colours, a font weight and move up/down visibility
 * flags. The icon, colour and visibility values are recomputed on each read from DeviceInstance
 * and the two Can flags. The font weight is fixed once in the constructor. The commands are
 * exposed for outside code to assign, and nothing here creates them.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using Brushes = Avalonia.Media.Brushes;

namespace GarviNex.ViewModels
{
    public class ProfileDevicesViewModel: ViewModelBase
    {
        
        /// <summary>
        /// These command slots are settable, and this class never assigns them, so they stay null
        /// until the owner sets them.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NextInstanceId { get; set; }
        public ReactiveCommand<Unit, Unit> PrevInstanceId { get; set; }

        public ReactiveCommand<Unit, Unit> RemoveDevice { get; set; }

        public FontWeight Weight { get; set; }

        public Bitmap? TypeIconSource
        {
            get
            {
                string iconPath = "";
                // Only the four listed type strings get an icon, matched exactly and
                // case-sensitively. Any other type leaves the path empty and the getter returns
                // null, so for example "Gamepad" yields no icon.
                switch (DeviceInstance.Type)
                {
                    case "joystick":
                        iconPath = @"joystick-icon.png";
                        break;
                    case "keyboard":
                        iconPath = @"keyboard-icon.png";
                        break;
                    case "mouse":
                        iconPath = @"mouse-icon.png";
                        break;
                    case "gamepad":
                        iconPath = @"gamepad-icon.png";
                        break;
                    default:
                        break;
                }

                if (!string.IsNullOrEmpty(iconPath)) 
                {
                    return UIHelper.GetBitmap($"Assets/{iconPath}");
                }
                return null;
            }
        }

        public Bitmap? ConnectedIconSource
        {
            get
            {
                return UIHelper.GetBitmap($"Assets/lightning-icon.png"); ;
            }
        }
        
        public ISolidColorBrush Color
        {
            get {
                return UIHelper.GetColorFromDeviceInstance(DeviceInstance);
            }
        }


        public ISolidColorBrush ConnectedColor
        {
            get
            {
                return DeviceInstance.Detected ? Brushes.Green : Brushes.Gray;
            }
        }

        private int deviceTypeCount;
        public int DeviceTypeCount
        {
            get => deviceTypeCount;
            set => this.RaiseAndSetIfChanged(ref deviceTypeCount, value);
        }


        private bool canIncreaseInstanceNumber = true;
        public bool CanIncreaseInstanceNumber
        {
            get => canIncreaseInstanceNumber;
            set
            {
                // MoveDownVisibility is raised here because it has no setter of its own to notify,
                // and this keeps that derived flag in step with CanIncreaseInstanceNumber.
                this.RaiseAndSetIfChanged(ref canIncreaseInstanceNumber, value);
                this.RaisePropertyChanged(nameof(MoveDownVisibility));
            }
        }
        private bool canDecreaseInstanceNumber = true;
        public bool CanDecreaseInstanceNumber
        {
            get => canDecreaseInstanceNumber;
            set
            {
                this.RaiseAndSetIfChanged(ref canDecreaseInstanceNumber, value);
                this.RaisePropertyChanged(nameof(MoveUpVisibility));
            }
        }

        public bool MoveUpVisibility
        {
            get { return CanDecreaseInstanceNumber ? true : false; }
        }
        public bool MoveDownVisibility
        {
            get { return CanIncreaseInstanceNumber ? true : false; }
        }

        public DeviceInstance DeviceInstance { get; set; }

        public ProfileDevicesViewModel(DeviceInstance instance, IPlatform platform) : base(platform)
        {
            DeviceInstance = instance;
            // Detected is read only here, so a later change to it leaves the weight as it was,
            // while ConnectedColor reflects the current value on each read.
            Weight = instance.Detected ? FontWeight.Bold : FontWeight.Regular;
        }

    }
}
