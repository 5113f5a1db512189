/*
 * View model for a round icon button. It turns an icon file name into a bitmap through UIHelper,
 * keeps a rounding value, and runs its command when the pointer is pressed.
 */
using Avalonia.Input;
using Avalonia.Media.Imaging;
using AlvoTro;
using ReactiveUI;
using System;

namespace GarviNex.ViewModels
{
    public class IconButtonViewModel : ViewModelBase
    {
        int rounding = 50;
        private string icon = "double-left-icon.png";

        public IconButtonViewModel(AlvoTro.Platform.IPlatform platform) : base(platform)
        {
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>? Command { get; set; }

        /// <summary>
        /// Icon is set through its setter, so bindings are notified of the Source change as well.
        /// </summary>
        public static IconButtonViewModel Create(string icon, ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> command, AlvoTro.Platform.IPlatform platform)
        {
            return new IconButtonViewModel(platform)
            {
                Icon = icon,
                Command = command
            };
        }

        public int Rounding
        {
            get => rounding;
            set
            {
                this.RaiseAndSetIfChanged(ref rounding, value);
            }
        }

        public Avalonia.Media.Imaging.Bitmap? Source
        {
            // The bitmap is looked up again on every read; the Icon setter raises a Source change
            // so the bound image reloads.
            get { return UIHelper.GetBitmapFromAssets(this.icon); }
        }
        public string Icon
        {
            get => icon;
            set
            {
                this.RaiseAndSetIfChanged(ref icon, value);
                this.RaisePropertyChanged(nameof(Source));
            }
        }

        public Action<object, PointerPressedEventArgs> PointerPressed
        {
            get => (o, args) =>
            {
                // Subscribing is what runs the command; with no command set, a press does nothing.
                Command?.Execute().Subscribe();
            };
        }
    }
}
