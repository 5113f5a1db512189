/*
 * Lets HotspotPointer point at a device hotspot: it registers itself by button name once a view
 * model is set, and reports an anchor point scaled by the view model's ratio.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class DeviceOverviewHotspot : View<DeviceOverviewHotspotViewModel>, IPointable
{
    public string ButtonName => ViewModel!.Name;

    public Visual Visual => this;

    public bool Visible
    {
        get => ViewModel.Opacity == .5f;
        set => ViewModel.Opacity = value ? 0.5f : 0;
    }

    public DeviceOverviewHotspot()
    {
        InitializeComponent();
        DataContextChanged += (o, a) =>
        {
            if (ViewModel is not null)
                HotspotPointer.Add(this);
        };
    }

    public Point GetPoint()
    {
        var scale = ViewModel.Ratio;
        // For example, Top 10, Radius 8 and Ratio 2 give y = (10 + 8 - 5) * 2 = 26.
        return new Point(ViewModel.Left, ViewModel.Top + ViewModel.Radius - 5) * scale;
    }
}
