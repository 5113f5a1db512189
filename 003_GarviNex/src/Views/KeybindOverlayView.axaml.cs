using Avalonia.Controls;

namespace GarviNex.Views;

/// <summary>
/// Shown through OverlayView while a bind waits for input.
/// </summary>
public partial class KeybindOverlayView : UserControl
{
	public KeybindOverlayView()
	{
		InitializeComponent();
	}
}
