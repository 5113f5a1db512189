/*
 * Device panel code-behind whose constructor only loads the paired XAML markup through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class DevicePanelView : View<DevicePanelViewModel>
{
	public DevicePanelView()
	{
		InitializeComponent();
	}
}
