/*
 * Avalonia code-behind for the confirm dialog view, typed to ConfirmDialogViewModel.
 */
using Avalonia.Controls;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class ConfirmDialogView : View<ConfirmDialogViewModel>
{
	public ConfirmDialogView()
	{
		// Loads the paired AXAML markup and builds the control tree.
		InitializeComponent();
	}
}
