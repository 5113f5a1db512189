/*
 * Code-behind for the device overview: a pointer press toggles visibility through the view model,
 * and entering or leaving a hotspot or button label makes HotspotPointer point from that item's
 * name or hide.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GarviNex.ViewModels;
using Avalonia.Media.Imaging;

namespace GarviNex.Views;

public partial class DeviceOverview : View<DeviceOverviewViewModel>
{
	#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. Consider declaring as nullable.
    public DeviceOverview()
    #pragma warning restore CS8618 // Non-nullable field must contain a value when exiting constructor. Consider declaring as nullable.
	{
		InitializeComponent();
	}

	private void OnPointerPressed(object sender, PointerPressedEventArgs e)
	{
		ViewModel.ToggleVisibility();
	}
	/// <summary>
	/// One handler serves both enter and exit, distinguished by routed event name; any other event
	/// does nothing.
	/// </summary>
	private void hoverHotspot(object sender, PointerEventArgs e)
	{
		// Direct cast: attaching this to a non-hotspot control throws InvalidCastException.
		var hotspot = (DeviceOverviewHotspot)sender;
		
		if (e.RoutedEvent?.Name == "PointerEntered")
		{
			HotspotPointer.PointFromButtonLabel(hotspot.ViewModel.Name);
		}
		else if (e.RoutedEvent?.Name == "PointerExited")
		{
			HotspotPointer.Hide();
		}
	}
	/// <summary>
	/// Same logic for button labels.
	/// </summary>
	private void hoverButtonLabel(object sender, PointerEventArgs e)
	{
		if (e.RoutedEvent?.Name == "PointerEntered")
		{
			HotspotPointer.PointFromButtonLabel(((DeviceButtonLabel)sender).ViewModel.Name);
		}
		else if (e.RoutedEvent?.Name == "PointerExited")
		{
			HotspotPointer.Hide();
		}
	}
}
