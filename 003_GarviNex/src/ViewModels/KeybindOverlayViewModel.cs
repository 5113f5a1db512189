/*
 * View model for the keybind overlay. It keeps a background brush and an opacity for binding, lets
 * the overlay always close, and closes with event args that carry no data.
 */
using Avalonia.Media;
using System.Reactive;
using ReactiveUI;
using AlvoTro.Keybinding;
using AlvoTro.Platform;

namespace GarviNex.ViewModels
{
    public class KeybindOverlayViewModel : ViewModelOverlayBase<ViewModelOverlayData>
    {
        /// <summary>
        /// Opacity starts at 0 until a caller sets it.
        /// </summary>
        private IBrush _background = Brush.Parse("#000000");
        private double _opacity;

        public KeybindOverlayViewModel(IPlatform platform) : base(platform)
        {
        }
        public override IBrush Background
        {
            get => _background;
            set
            {
                this.RaiseAndSetIfChanged(ref _background, value);
            }
        }
        public override double Opacity
        {
            get => _opacity;
            set
            {
                this.RaiseAndSetIfChanged(ref _opacity, value);
            }
        }

        /// <summary>
        /// Closing is never refused.
        /// </summary>
        protected override bool canClose()
        {
            return true;
        }

        /// <summary>
        /// The result carries null data, so handlers of this overlay's close must not expect a
        /// payload.
        /// </summary>
        protected override ViewModelOverlayEventArgs<ViewModelOverlayData> close()
        {
            return new ViewModelOverlayEventArgs<ViewModelOverlayData>(null);
        }
    }
}
