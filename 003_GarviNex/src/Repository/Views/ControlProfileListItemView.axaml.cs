/*
 * Avalonia view for one control profile list item that passes pointer events to its view model to
 * show or hide the item's buttons.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GarviNex.Repository.ViewModels;

namespace GarviNex.Repository.Views;

public partial class ControlProfileListItemView : View<ControlProfileListItemViewModel>
{
    public ControlProfileListItemView() => InitializeComponent();

    /// <summary>
    /// ViewModel must already be assigned when pointer events arrive.
    /// </summary>
    private void HideButtons(object? sender, PointerEventArgs args) => ViewModel!.HideButtons();

    private void ShowButtons(object? sender, PointerEventArgs args) => ViewModel!.ShowButtons();
}
