/*
 * Presents one detected device, keeping its instance text, an enabled flag and a type icon. The
 * icon is chosen from the device type string.
 */
using AlvoTro.Device;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System.Reactive;
using System.Runtime.CompilerServices;

namespace GarviNex.ViewModels
{
    public class ProfileDetectedDeviceViewModel:ViewModelBase
    {
		public ReactiveCommand<Unit, Unit> AddToProfile { get; set; }


		private string instance = "";
        public string Instance
		{
            get
			{
                return instance;
			}
            set
			{
                this.RaiseAndSetIfChanged(ref instance, value);
			}
        }


		/// <summary>
		/// Joystick, keyboard and gamepad types get a bundled icon; any other type returns null, so
		/// no icon is shown.
		/// </summary>
		public Avalonia.Media.Imaging.Bitmap? TypeIconSource
		{
			get
			{
				string icon_src = "";
				switch (DeviceInstance.Type)
				{
					case "joystick":
						icon_src = "Assets/joystick-icon.png";
						break;
					case "keyboard":
						icon_src = "Assets/keyboard-icon.png";
						break;
					case "gamepad":
						icon_src = "Assets/gamepad-icon.png";
						break;
				}

				if(!string.IsNullOrEmpty(icon_src)) 
					return UIHelper.GetBitmap(icon_src);
				else
					return null;
			}
		}

		private bool enableButton = true;
		public bool Enabled
		{
			get
			{
				return enableButton;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref enableButton, value);
			}
		}


		/// <summary>
		/// Set once by the constructor; TypeIconSource reads its Type on each get.
		/// </summary>
		public DeviceInstance DeviceInstance { get; set; }

		public ProfileDetectedDeviceViewModel(DeviceInstance instance, IPlatform platform) : base(platform)
		{
			this.DeviceInstance = instance;
		}

	}
}
