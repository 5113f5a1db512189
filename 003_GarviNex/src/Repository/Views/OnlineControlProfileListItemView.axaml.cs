/*
 * Code-behind of one row in the online profile list: pointer handlers wired in the markup tell the
 * row's view model to show or hide its buttons.
 */
using Avalonia.Input;
using GarviNex.Repository.ViewModels;

namespace GarviNex.Repository.Views;

public partial class OnlineControlProfileListItemView : View<OnlineControlProfileListItemViewModel>
{
    public OnlineControlProfileListItemView() => InitializeComponent();

    private void HideButtons(object? sender, PointerEventArgs args) => ViewModel!.HideButtons();

    private void ShowButtons(object? sender, PointerEventArgs args) => ViewModel!.ShowButtons();
}
