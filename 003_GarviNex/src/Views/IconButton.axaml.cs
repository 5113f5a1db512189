/*
 * Defines an icon button view whose ReactiveCommand is a styled Avalonia property, so it can be
 * set from XAML or bound like other properties; the getter and setter both go through
 * CommandProperty.
 */
using Avalonia;
using ReactiveUI;
using System.Reactive;

namespace GarviNex.Views;

public partial class IconButton : View<ViewModels.IconButtonViewModel>
{
    public ReactiveCommand<Unit, Unit> Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public IconButton()
    {
        InitializeComponent();
    }

    public static readonly StyledProperty<ReactiveCommand<Unit, Unit>> CommandProperty = AvaloniaProperty.Register<IconButton, ReactiveCommand<Unit, Unit>>(
        nameof(Command)
    );
}
