/*
 * Holds the two main-window coordinates of a pointer line between two pointable elements. Draw
 * converts each element's origin to window coordinates, adds that element's own point offset,
 * remembers both elements and shows them. The Visible setter then shows or hides the line and both
 * remembered elements together.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.VisualTree;
using AlvoTro.Device;
using AlvoTro.Platform;
using System.Linq;
using ReactiveUI;

namespace GarviNex.ViewModels
{
    public class HotspotPointerViewModel : ViewModelBase
    {
        private Point startPoint;
        private Point endPoint;
        private bool visible;
        IPointable fromPointable;
        IPointable toPointable;

        public HotspotPointerViewModel(AlvoTro.Platform.IPlatform platform) : base(platform)
        {
        }

        public Point StartPoint
        {
            get => this.startPoint;
            set
            {
                this.RaiseAndSetIfChanged(ref startPoint, value);
            }
        }
        public Point EndPoint
        {
            get => this.endPoint;
            set
            {
                this.RaiseAndSetIfChanged(ref endPoint, value);
            }
        }

        public bool Visible
        {
            get => this.visible;
            set
            {
                this.RaiseAndSetIfChanged(ref visible, value);
                // The elements remembered by the last Draw follow the pointer's visibility; before
                // any Draw there are none to update.
                if (fromPointable != null) fromPointable.Visible = value;
                if (toPointable != null) toPointable.Visible = value;
            }
        }

        public void Draw(IPointable from, IPointable to)
        {
            Visual? startElement = from.Visual;
            Visual? endElement = to.Visual;
            // Outside a classic desktop lifetime, or when there is no main window, Draw returns
            // with no change.
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
            if (lifetime == null) return;
            Visual? mainWindow = lifetime.MainWindow;
            if (mainWindow == null) return;
            // Each element's top-left corner is mapped into the main window; for example, an
            // element at (120, 40) with GetPoint (10, 5) gives the point (130, 45).
            StartPoint = startElement.TranslatePoint(new Point(0, 0), mainWindow).Value;
            EndPoint = endElement.TranslatePoint(new Point(0, 0), mainWindow).Value;

            StartPoint = StartPoint + from.GetPoint();
            EndPoint = EndPoint + to.GetPoint();
            fromPointable = from;
            toPointable = to;
            // Only the start element is shown directly; the end element is shown through the
            // Visible setter, which sets both.
            from.Visible = true;
            this.Visible = true;
        }
    }
}
