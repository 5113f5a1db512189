/*
 * Holds one shared pointer view that links hotspots and button labels by button name and asks its
 * view model to draw between them. The first HotspotPointer constructed becomes the shared
 * instance. Hotspots and labels register through the static Add methods, and the Point methods
 * draw only when the entries they need exist.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class HotspotPointer : View<HotspotPointerViewModel>
{
    private static HotspotPointer instance;
    Dictionary<string, DeviceOverviewHotspot> hotspots = [];
    Dictionary<string, DeviceButtonLabel> buttonLabels = [];

    public HotspotPointer()
    {
        InitializeComponent();
        DataContext = new HotspotPointerViewModel(platform);
        // Later instances leave the first one as the target of every static call.
        if (instance is null)
            instance = this;
    }

    public static void Add(DeviceOverviewHotspot hotspot)
    {
        // Registering the same name again replaces the earlier hotspot.
        instance.hotspots[hotspot.ButtonName] = hotspot;
    }

    public static void Add(DeviceButtonLabel label)
    {
        instance.buttonLabels[label.ButtonName] = label;
    }

    public static void Hide()
    {
        if (instance is not null && instance.ViewModel is not null)
            instance.ViewModel.Visible = false;
    }

    public static void PointFromButtonLabel(string name)
    {
        if (instance.hotspots.ContainsKey(name) && instance.buttonLabels.ContainsKey(name))
        {
            var hotspot = instance.hotspots[name];
            var label = instance.buttonLabels[name];
            instance.ViewModel.Draw(hotspot, label);
        }
    }

    public static void PointFromHotspot(string name, IPointable pointable)
    {
        if (instance.hotspots.ContainsKey(name))
        {
            var hotspot = instance.hotspots[name];
            instance.ViewModel.Draw(hotspot, pointable);
        }
    }
}
