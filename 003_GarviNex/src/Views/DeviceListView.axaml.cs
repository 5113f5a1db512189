/*
 * Device list code-behind; its constructor just loads the paired XAML markup via
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class DeviceListView : View<DeviceListViewModel>
{
	public DeviceListView()
	{
		InitializeComponent();
	}
}
