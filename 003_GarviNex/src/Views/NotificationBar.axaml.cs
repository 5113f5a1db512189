/*
 * Code-behind for a notification bar: its link button runs the view model's optional LinkAction,
 * and hovering the bar moves the view model's Timeout to the latest possible time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using System;
using System.Timers;
using GarviNex.ViewModels;
using Avalonia.Media;
using static GarviNex.ViewModels.NotificationBarViewModel;

namespace GarviNex.Views;

public partial class NotificationBar : View<NotificationBarViewModel>
{
    private static readonly NotificationBar None = new NotificationBar();
    public NotificationBar(object a)
    { }

    public NotificationBar()
    {
        InitializeComponent();
    }

    private void linkActionButton_Click(object? sender, RoutedEventArgs e)
    {
        // LinkAction is optional, so a bar without one does nothing on click.
        if (ViewModel.LinkAction != null)
        {
            ViewModel.LinkAction();
        }
    }

    private void OnPointerEntered(object? sender, PointerEventArgs e)
    {
        // DateTime.MaxValue is a deadline no clock reaches, so once hovered the timeout is put off
        // indefinitely.
        ViewModel.Timeout = DateTime.MaxValue;
    }

    
}
