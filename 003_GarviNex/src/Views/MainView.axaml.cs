/*
 * Code-behind for the main view, typed to MainViewModel, whose only work is loading its AXAML
 * layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Platform.Storage;
using GarviNex.ViewModels;
using ReactiveUI;
using System.Reactive.Linq;

namespace GarviNex.Views;

public partial class MainView : View<MainViewModel>
{

    /// <summary>
    /// Controls declared in the markup exist only after InitializeComponent returns.
    /// </summary>
    public MainView() => InitializeComponent();
}
