/*
 * Places one hotspot marker over a scaled device image, built from an ImageHotspot by
 * FromDeviceOverviewHotspot.
 */
using Avalonia;
using AlvoTro.Device;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using AlvoTro.Platform;

namespace GarviNex.ViewModels
{
    public class DeviceOverviewHotspotViewModel : ViewModelBase
    {
        string _name = "";
        float opacity;
        Avalonia.Thickness thickness;
        public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
        public float Opacity { get => opacity; set => this.RaiseAndSetIfChanged(ref opacity, value); }
        public Avalonia.Thickness Margin { get => thickness; set => this.RaiseAndSetIfChanged(ref thickness, value); }
        public Action<string> HoverCallback { get; private set; } = (string s) => { };
        /// <summary>
        /// Fixed marker size; half of it offsets the margin in FromDeviceOverviewHotspot.
        /// </summary>
        public int Radius
        {
            get
            {
                return 16;
            }
        }

        public float Ratio { get; private set; }

        public int Top { get; private set; }
        public int Left { get; private set; }

        public DeviceOverviewHotspotViewModel(IPlatform platform) : base(platform)
        {
        }
        public static DeviceOverviewHotspotViewModel FromDeviceOverviewHotspot(ImageHotspot hotspot, float imageRatio, IPlatform platform)
        {
            var devicehs = new DeviceOverviewHotspotViewModel(platform);
            devicehs.Name = hotspot.Button;

            // Scales the hotspot's image coordinates and shifts them by half the 16-pixel radius
            // so the marker centres on the point. X 100 and Y 50 at ratio 0.5 give a left margin
            // of 50 − 8 = 42 and a top margin of 25 − 8 = 17.
            devicehs.Margin = new Thickness(hotspot.X * imageRatio - (devicehs.Radius / 2), hotspot.Y * imageRatio - (devicehs.Radius / 2), 0, 0);
            // Top and Left keep the unscaled image coordinates, unlike Margin.
            devicehs.Top = hotspot.Y;
            devicehs.Left = hotspot.X;
            devicehs.Ratio = imageRatio;
            return devicehs;
        }
    }
}
