/*
 * Loads a device picture description (DeviceImage) when a device file or asset is loaded, or when
 * a profile loads and a bundled description matches one of its joysticks. It exposes the name,
 * image path, scaled picture size and hotspot view models for binding. Every path ends in
 * SetFromDeviceImage, whose Image setter loads the bitmap into imageSource. That bitmap must exist
 * before the hotspots are built, because their positions are scaled by the ratio of
 * DeviceImageWidth to the bitmap's width. A toggle command and ToggleVisibility flip the panel's
 * Visible flag.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using AlvoTro;
using AlvoTro.Device;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace GarviNex.ViewModels
{
    public class DeviceOverviewViewModel : ViewModelBase
    {
        private DeviceImage deviceImage = new DeviceImage();
        IPBitmap? imageSource;

        private string name = "No device loaded";
        private string description = "Open a device configuration in file menu";
        private string image = "";
        private int deviceImageWidth = 400;
        private bool showButtonLabels = true;
        private HotspotPointerViewModel hotspotPointerViewModel;
        private IconButtonViewModel iconButton;
        ObservableCollection<DeviceOverviewHotspotViewModel> deviceOverviewHotspotViewModels = new ObservableCollection<DeviceOverviewHotspotViewModel>();
        private bool visible = true;

        public DeviceOverviewViewModel(IPlatform platform) : base(platform)
        {
            // When a profile loads, the bundled device descriptions are searched for one that
            // matches a joystick in it.
            AlvoTro.SCXML.Profile.ProfileLoaded += (o, args) =>
            {
                this.FindEligibleDeviceForOverview();
            };

            // Only "file" and "avares" sources are handled; a device loaded from any other scheme
            // leaves the overview unchanged.
            MainDevice.DeviceLoaded += (o, args) =>
            {
                switch (args.Source.Scheme)
                {
                    case "file":
                        LoadFromFilename(args.Source);
                        break;
                    case "avares":
                        LoadFromAsset(args.Source);
                        break;
                }
            };

            // The button gets the single command instance built here; that command flips Visible
            // but does not swap the icon, which only ToggleVisibility does.
            IconButton = IconButtonViewModel.Create("double-left-icon.png", this.ToggleVisibilityCommand, platform);
            this.hotspotPointerViewModel = new HotspotPointerViewModel(platform);
        }

        /// <summary>
        /// Every read of this property builds a new command object, so callers that compare or
        /// reuse it see different instances.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleVisibilityCommand
        {
            get
            {
                return ReactiveCommand.Create(() =>
                {
                    Visible = !Visible;
                });
            }
        }

        /// <summary>
        /// The source Uri is passed together with the stream so the description knows where it came
        /// from.
        /// </summary>
        public void LoadFromAsset(Uri source)
        {
            Stream assetSource = UIHelper.GetStream(source);
            this.deviceImage = DeviceImage.FromStream(assetSource, source);
            this.SetFromDeviceImage(deviceImage);
        }

        public void LoadFromFilename(Uri filename)
        {
            this.deviceImage = DeviceImage.FromFile(filename.LocalPath);
            this.SetFromDeviceImage(deviceImage);
        }

        /// <summary>
        /// A null description returns before anything is cleared, so the previous device stays
        /// shown. Otherwise the name is the first product or "Untitled device". For an "avares"
        /// image the full URI string is kept, and for a "file" image the unescaped local path is
        /// kept, so "/pads/My%20Pad.png" becomes "/pads/My Pad.png". Any other scheme leaves Image
        /// as it was.
        /// </summary>
        public void SetFromDeviceImage(DeviceImage deviceImage)
        {
            if (deviceImage == null) return;
            this.DeviceOverviewHotspotViewModels.Clear();
            this.Name = deviceImage.Products.Count > 0 ? deviceImage.Products[0] : "Untitled device";

            switch (deviceImage.ImagePath.Scheme)
            {
                case "avares":
                    this.Image = deviceImage.ImagePath.ToString();
                    break;
                case "file":
                    this.Image = Uri.UnescapeDataString(deviceImage.ImagePath.AbsolutePath);
                    break;
            }
            this.Description = "";

            // The hotspot list was already cleared above, so returning here leaves the overview
            // with no hotspots.
            if (this.image == null)
            {
                NotifyUser.Error("Could not show device image. The configuration is missing an image");
                return;
            }

            // No hotspots are built without a loaded bitmap. With width 400 and an 800-pixel-wide
            // bitmap, the ratio is 0.5, so a hotspot at x=300 is placed at x=150.
            if (this.imageSource != null)
            {
                foreach (ImageHotspot hotspot in deviceImage.Hotspots)
                {
                    float w = this.DeviceImageWidth;
                    float f = this.imageSource.Width;
                    float ratio = w / f;

                    DeviceOverviewHotspotViewModel hotspotViewModel = DeviceOverviewHotspotViewModel.FromDeviceOverviewHotspot(hotspot, ratio, _platform);
                    DeviceOverviewHotspotViewModels.Add(hotspotViewModel);
                }
            }

        }

        public DeviceImage? DeviceImage
        {
            get => this.deviceImage;
        }

        public IPBitmap? Source
        {
            get { return this.imageSource; }
        }

        public string Name
        {
            get => name;
            set
            {
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                this.RaiseAndSetIfChanged(ref description, value);
            }
        }

        /// <summary>
        /// Setting this also loads the bitmap. It first tries the platform's asset lookup, and on
        /// an IOException it opens the same string as a file. It then re-announces Source, Ratio
        /// and both dimensions, which are all derived from the bitmap.
        /// </summary>
        public string Image
        {
            get => image;
            set
            {
                this.RaiseAndSetIfChanged(ref image, value);

                if (image != null)
                {
                    try
                    {
                        imageSource = _platform.Assets().GetBitmap(image);
                    } catch (IOException ioe)
                    {
                        this.imageSource = new GarviNex.Platform.AvaloniaBitmap(_platform.FileOpenRead(image));
                    }
                }

                this.RaisePropertyChanged(nameof(Source));
                this.RaisePropertyChanged(nameof(Ratio));
                this.RaisePropertyChanged(nameof(DeviceImageHeight));
                this.RaisePropertyChanged(nameof(DeviceImageWidth));
            }
        }

        /// <summary>
        /// Changing the width alone does not re-announce Ratio or DeviceImageHeight, and it does
        /// not rescale hotspots that are already built; only the Image setter and
        /// SetFromDeviceImage do that.
        /// </summary>
        public int DeviceImageWidth
        {
            get => this.deviceImageWidth;
            set
            {
                this.RaiseAndSetIfChanged(ref deviceImageWidth, value);
            }
        }

        public int DeviceImageHeight
        {
            // The picture's height scaled by Ratio, so it keeps its aspect; with no bitmap loaded it is 0.
            get => (int)((this.imageSource?.Height ?? 0) * Ratio);
        }

        /// <summary>
        /// This is the scale from bitmap pixels to the displayed width: 400 / 800 = 0.5. Without a
        /// bitmap it is 0, so DeviceImageHeight is 0 too.
        /// </summary>
        public float Ratio
        {
            get
            {
                if (imageSource == null) return 0;
                return (float)this.DeviceImageWidth / imageSource.Width;
            }
        }

        public HotspotPointerViewModel HotspotPointer
        {
            get => this.hotspotPointerViewModel;
            set
            {
                this.RaiseAndSetIfChanged(ref hotspotPointerViewModel, value);
            }
        }

        public bool ShowButtonLabels
        {
            get => this.showButtonLabels;
            set
            {
                this.RaiseAndSetIfChanged(ref showButtonLabels, value);
            }
        }

        public ObservableCollection<DeviceOverviewHotspotViewModel> DeviceOverviewHotspotViewModels
        {
            get => this.deviceOverviewHotspotViewModels;
        }

        public bool Visible
        {
            get => this.visible;
            set
            {
                this.RaiseAndSetIfChanged(ref visible, value);
            }
        }

        /// <summary>
        /// Each joystick in the profile is looked up by its product name. A joystick with no match
        /// passes null, which SetFromDeviceImage ignores, so the last matching joystick in the list
        /// is the one that stays shown.
        /// </summary>
        public void FindEligibleDeviceForOverview()
        {
            if (Profile.Instance == null) return;

            var eligibleDevices = Profile.Instance?.GetEligibleDevices();
            foreach (DeviceInstance device in eligibleDevices)
            {
                if (device.Type == "joystick")
                {
                    DeviceImage? deviceImage = CheckDeviceConfigurationsForName(device.Product);
                    this.SetFromDeviceImage(deviceImage);
                    // A matching picture opens the overview panel, as a device file opened does.
                    if (deviceImage != null && MainViewModel.Instance != null) MainViewModel.Instance.BindingWorkspace.ShowDeviceOverview = true;
                }
            }
        }

        /// <summary>
        /// Each ".xml" asset under the fixed-devices folder is parsed in turn until one lists a
        /// product equal to the name. The comparison is exact and case-sensitive, and the first
        /// such description is returned. The result is null if none matches.
        /// </summary>
        public static DeviceImage? CheckDeviceConfigurationsForName(string name)
        {
            DeviceImage? deviceImage;
            var deviceDefinitionsPath = "avares://GarviNex.Shared/Assets/fixed-devices";
            foreach (var u in Avalonia.Platform.AssetLoader.GetAssets(new Uri(deviceDefinitionsPath), null))
            {
                var extension = Path.GetExtension(u.ToString());
                if (extension == ".xml")
                {
                    // The file's relative image name is resolved beside it by DeviceImage.ImagePath.
                    deviceImage = DeviceImage.FromStream(UIHelper.GetStream(u), u);

                    if (deviceImage != null)
                    {
                        foreach (string product in deviceImage.Products)
                        {
                            if (name == product)
                            {
                                return deviceImage;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The icon is chosen from the state before the flip: a visible panel gets the
        /// right-pointing icon and is then hidden.
        /// </summary>
        public void ToggleVisibility()
        {
            this.IconButton.Icon = this.Visible ? "double-right-icon.png" : "double-left-icon.png";
            this.Visible = !this.Visible;
        }

        /// <summary>
        /// The setter is private, so only the constructor replaces the button, and bindings are
        /// notified when it does.
        /// </summary>
        public IconButtonViewModel IconButton
        {
            get => iconButton;
            private set
            {
                this.RaiseAndSetIfChanged(ref iconButton, value, nameof(IconButton));
            }
        }
    }
}
