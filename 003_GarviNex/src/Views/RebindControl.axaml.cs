/*
 * Represents one input rebinding as a pointable view. While the pointer is over it, the view shows
 * a hotspot pointer labelled with the gamepad button and listens on the main window for Space,
 * which removes the binding. Entering subscribes the key handler, and leaving or removing
 * unsubscribes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using AlvoTro.Device;
using System;
using GarviNex.Views;
using Avalonia.Interactivity;

namespace GarviNex.Views
{
    public partial class RebindControl : View<ViewModels.RebindControlViewModel>, IPointable
    {
        public string ButtonName
        {
            get
            {
                if (ViewModel != null && ViewModel.ActionRebind != null)
                {
                    DeviceInput? device = DeviceInput.FromRebind(ViewModel.ActionRebind.Input);

                    if (device != null && device.Source != null && device.Source.Type == DeviceType.Gamepad)
                    {
                        string button = device.VPCButton ?? string.Empty;
                        // Only names that are "button" plus at least one more character count, so
                        // "button12" gives "Button 12", while "button" alone gives an empty label.
                        if (button.Length > 6 && button.Substring(0, 6) == "button")
                        {
                            return "Button " + button.Substring(6, button.Length - 6);
                        }
                    }
                }

                return string.Empty;
            }
        }

        public Visual Visual
        {
            get
            {
                return this;
            }
        }

        private bool _visible = true;
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }


        public RebindControl()
        {
            InitializeComponent();
        }

        private void HoverHandler(object? sender, PointerEventArgs e)
        {
            // The routed event name picks the branch, so one handler serves both entering and
            // leaving.
            if (e.RoutedEvent.Name == "PointerExited")
            {
                HotspotPointer.Hide();
                // Without this, Space would still remove this binding after the pointer has left.
                MainWindow.GetMainWindow().KeyUp -= this.onKeyUp;
            }

            if (e.RoutedEvent.Name == "PointerEntered")
            {
                // An empty label means the input is not a recognised gamepad button, so no pointer
                // is shown, but Space can still remove the binding.
                if (!string.IsNullOrEmpty(ButtonName))
                    HotspotPointer.PointFromHotspot(this.ButtonName, this);
                MainWindow.GetMainWindow().KeyUp += this.onKeyUp;
            }
        }

        /// <summary>
        /// Anchors the pointer at the left edge, vertically centred: a control 40 high gives (0,
        /// 20).
        /// </summary>
        public Point GetPoint()
        {
            int left = 0;
            int midY = (int)(this.Bounds.Height / 2);

            Point point = new Point(left, midY);

            return point;
        }

        private void onKeyUp(object? sender, KeyEventArgs args)
        {
            if (args.Key == Avalonia.Input.Key.Space)
            {
                ViewModel?.Remove();
                // A removed binding leaves the screen without a PointerExited.
                MainWindow.GetMainWindow().KeyUp -= this.onKeyUp;
            }
        }
    }
}
