using Avalonia.Controls;
using Avalonia.Input;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class ProfileBindings : View<ProfileBindingsViewModel>
{
    public ProfileBindings()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only typed or picked text becomes the filter; the text the keybind search puts in the box
    /// stays out of ActionMappingFilter, which would drop the search result.
    /// </summary>
    private void Filter_KeyUp(object? sender, KeyEventArgs args)
    {
        ViewModel.ActionMappingFilter = (sender as AutoCompleteBox)?.Text ?? "";
    }

    private void Filter_SelectionChanged(object? sender, SelectionChangedEventArgs args)
    {
        if (args.AddedItems.Count > 0)
        {
            ViewModel.ActionMappingFilter = (sender as AutoCompleteBox)?.Text ?? "";
        }
    }
}
