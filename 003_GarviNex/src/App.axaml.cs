using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using GarviNex.Platform;
using GarviNex.ViewModels;
using GarviNex.Views;

namespace GarviNex;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The view model exists before the window's DataContext is set: MainView has no
            // DataContext of its own and the Debug tab reads MainViewModel.Instance when the
            // content is built. The window comes first, so the keybinding module it registers
            // takes up a loaded profile before the view models show it.
            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel(AvaloniaPlatform.Instance) };
            desktop.Exit += (sender, args) => AvaloniaPlatform.Instance.RaiseApplicationExit();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
