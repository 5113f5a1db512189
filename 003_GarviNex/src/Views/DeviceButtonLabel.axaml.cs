/*
 * Labels a device hotspot, registers itself with HotspotPointer once it has a view model, and
 * reports the top centre of its inner label as an anchor point.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class DeviceButtonLabel : View<DeviceOverviewHotspotViewModel>, IPointable
{
    public string ButtonName => ViewModel.Name;

    public Visual Visual => this;

    private bool _visible = false;

    public bool Visible
    {
        set => _visible = value;
        get => _visible;
    }


    public DeviceButtonLabel()
    {
        InitializeComponent();
        DataContextChanged += (o, a) =>
        {
            // The view model is not yet set during construction, so registration waits until a
            // data context change supplies one.
            if (ViewModel is not null)
            {
                HotspotPointer.Add(this);
            }
        };
    }

    /// <summary>
    /// For a label 100 wide, the point (50, 0) in the label's coordinates is translated into this
    /// control's coordinates. If the translation yields no point, the result falls back to (0, 0).
    /// </summary>
    public Point GetPoint() => label.TranslatePoint(new Point(label.Bounds.Width/2, 0), this).GetValueOrDefault();
}
