/*
 * Code-behind for a keybind search view: it focuses and selects the search input once shown, hides
 * a pressed button's label behind a running loading control until the view model raises
 * RebindCompleted, and maps Escape and Enter key releases to the view model's cancel or apply
 * actions.
 */
using Avalonia.Controls;
using GarviNex.ViewModels;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Input;

namespace GarviNex.Views;

public partial class KeybindSearchView : View<KeybindSearchViewModel>
{
    public KeybindSearchView()
    {
        InitializeComponent();
        // Focus and selection wait until the input is attached to the visual tree.
        KeybindSearchInput.AttachedToVisualTree += (o, a) =>
        {
            KeybindSearchInput.Focus(NavigationMethod.Pointer);
            KeybindSearchInput.SelectAll();
        };
        DataContextChanged += (o, a) =>
        {
        };
    }

    private void onPointerPressedEventHandler(object sender, RoutedEventArgs args)
    {
        Button? button = sender as Button;
        if (button == null) { return; }

        TextBlock? label = button.FindDescendantOfType<TextBlock>();
        LoadingControl? loader = button.FindDescendantOfType<LoadingControl>();
        // Visibility is swapped only when the button contains both a TextBlock and a
        // LoadingControl.
        if (label != null && loader != null)
        {
            label.IsVisible = false;
            loader.IsVisible = true;
        }

        // The handler is declared as null first so the lambda can unsubscribe itself after a
        // single completion.
        KeybindSearchViewModelRebindEventHandler? onRebindCompleted = null;
        onRebindCompleted = (object rebindSender, KeybindSearchViewModelRebindEventArgs rebindArgs) => {
            if (label != null && loader != null)
            {
                label.IsVisible = true;
                loader.IsVisible = false;
            }
            ViewModel.RebindCompleted -= onRebindCompleted;
        };
        ViewModel.RebindCompleted += onRebindCompleted;
        if(loader != null)
        {
            loader.Start();
        }
    }

    void OnKeyUp(object? sender, KeyEventArgs args)
    {
        // Any key other than Escape or Enter is ignored.
        if(args.Key == Key.Escape) {
            ViewModel.CancelAndClose();
        }
        if(args.Key == Key.Enter) {
            ViewModel.ApplyAndClose();
        }
    }

}
