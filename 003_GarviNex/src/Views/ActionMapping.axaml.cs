using Avalonia.Interactivity;
using Avalonia.Input;
using System;
using Avalonia.Controls;
using GarviNex.ViewModels;
using Avalonia.Threading;
using AlvoTro;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Primitives;
using Avalonia;
using AlvoTro.Device;

namespace GarviNex.Views;

public partial class ActionMapping : View<ActionMappingViewModel>
{
    /// <summary>
    /// Never set true in this class, so the listening check in ActionMapping_Pressed only blocks a
    /// press if it is set elsewhere.
    /// </summary>
    bool _listening = false;
    DeviceInputListener _inputListener = new DeviceInputListener();
    ActionMappingViewModel? _subscribed;

    public ActionMapping()
    {
        InitializeComponent();
        // The handlers move from the previous view model to the new one, so a reused view follows
        // only the rebinds of the view model it shows.
        DataContextChanged += (_, _) => 
        {
            if (_subscribed != null)
            {
                _subscribed.RebindStarted -= rebindStartedEventHandler;
                _subscribed.RebindCompleted -= rebindCompletedEventHandler;
            }
            _subscribed = DataContext as ActionMappingViewModel;
            if (_subscribed != null)
            {
                _subscribed.RebindStarted += rebindStartedEventHandler;
                _subscribed.RebindCompleted += rebindCompletedEventHandler;
            }
        };

    }

    /// <summary>
    /// Unknown actions cannot be bound; the button check drops presses that arrive after the mouse
    /// button is already released.
    /// </summary>
    private async void ActionMapping_Pressed(object sender, PointerPressedEventArgs e)
    {
        // doesn't help focus issue. see below for full comment
        var focusManager = ((TopLevel?)MainWindow.GetMainWindow())?.FocusManager;
        focusManager?.ClearFocus();
        
        // this is a bug with avalonia. if you call this.Focus() here it messes with drags InputElement.Focus does not consider any
        // presses a valid focus. we have tried so many variations of grid/stackpanel/border/listbox. it works in some places but not here
        // PointerPressed is a RoutedEvent. these events are often handled on children/subcontrol level during the tunneling phase (before bubbling). we could implement full custom RoutedEvent-pipeline, or handle Tapped/PointerReleased instead
        // https://github.com/AvaloniaUI/Avalonia/issues/16135

        // there is a corner case we can still get pressed event even though the mouse button is no longer pressed.
        // I think this happens when the mouse leaves the core avalonia area because this is a borderless window.
        // the controller socket can still be listening for the device in that case and will get junk input events.
        // this check guards against that.
        if (!ViewModel.IsUnknownAction && !_listening && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            await ViewModel.Bind();
        }
    }

    private void rebindStartedEventHandler(object sender, EventArgs args)
    {
        // Invoke runs synchronously on the UI thread, because the rebind events may be raised from
        // the device listener's thread.
        Dispatcher.UIThread.Invoke(() => 
        { 
            // Swapping the classes rather than adding one keeps actionMapping and listening styles
            // from applying together; the unknown class is left untouched.
            MappingBorder.Classes.Remove("actionMapping");
            MappingBorder.Classes.Add("listening");
        });
    }

    private void rebindCompletedEventHandler(object sender, EventArgs args)
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            MappingBorder.Classes.Remove("listening");
            MappingBorder.Classes.Add("actionMapping");
        });
    }

    private void RebindControl_Pressed(object sender, PointerPressedEventArgs e)
    {
        if (sender is Control control)
        {
            // Opens the flyout attached to the clicked RebindControl; without one attached,
            // nothing is shown.
            FlyoutBase.ShowAttachedFlyout(control);
        }
    }

    // This handler handles KeyUp events from the main window.
    // On ESCAPE it clears notifications, cancels listening and detaches itself from the main window
    public void ActionMapping_KeyUp(object sender, KeyEventArgs args)
    {
        if (args.Key == Key.Escape)
        {
            NotifyUser.Clear();
            _inputListener.CancelListen();
            var mainWindow = MainWindow.GetMainWindow();
            if (mainWindow != null)
            {
                // Detaches only after Escape, so the handler stays on the main window until then.
                mainWindow.KeyUp -= ActionMapping_KeyUp;
            }
        }
    }

    private void HoverHandler(object sender, PointerEventArgs e)
    {
        ViewModel.HoverHandler(sender, e);
    }
}
