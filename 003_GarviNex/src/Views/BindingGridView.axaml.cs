/*
 * Shows a loading indicator in place of a pressed button's text label, then restores the label
 * when the view model raises RebindCompleted.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.VisualTree;
using GarviNex.ViewModels;
using System;

namespace GarviNex.Views;

public partial class BindingGridView : View<BindingsGridViewModel>
{    
    public BindingGridView()
    {        
        InitializeComponent();
    }

    private void onPointerPressedEventHandler(object? sender, RoutedEventArgs args)
    {
        if(sender is not Button button)
        {
            return;
        }
        // Takes the first TextBlock and LoadingControl found in the button's visual tree; if
        // either is missing, visibility is left alone but the completion handler is still
        // subscribed.
        var label = button.FindDescendantOfType<TextBlock>();
        var loader = button.FindDescendantOfType<LoadingControl>();

        if(label != null && loader != null)
        {
            label.IsVisible = false;
            loader.IsVisible = true;
        }

        // Captures this press's label and loader, and unsubscribes itself after running, so each
        // press's handler fires once and handlers do not pile up.
        void controlRebindComplete(object? sender, EventArgs args)
        {
            if (label != null && loader != null)
            {
                label.IsVisible = true;
                loader.IsVisible = false;
            }
            this.ViewModel.RebindCompleted -= controlRebindComplete;
        }

        this.ViewModel.RebindCompleted += controlRebindComplete;

        if(loader != null)
        {
            loader.Start();
        }
    }
}
