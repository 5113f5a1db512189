/*
 * Main window that loads its markup when constructed and offers a static lookup of the running
 * desktop app's main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Net.Http;
using System.Text.Json;

#nullable disable
namespace GarviNex.Launcher.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Yields null outside a classic desktop lifetime, before a main window is set, or when that
    /// window is another type.
    /// </summary>
    public static MainWindow Current => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
}
