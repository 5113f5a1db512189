/*
 * Code-behind for the overlay view, where a pointer press closes the overlay when its inner view
 * model permits closing on escape.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using GarviNex.ViewModels;
using ReactiveUI;

namespace GarviNex.Views;

public partial class OverlayView : View<OverlayViewModel>
{
	public OverlayView()
	{
		InitializeComponent();
	}

	private void OnPointerPressed(object sender, PointerPressedEventArgs args)
	{
		// A null view model or inner view model fails this pattern, so the press is ignored.
		if (ViewModel?.InnerViewModel is { CloseOnEscape: true })
			ViewModel.CloseOnEscape();
	}
}
