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
            // The view model exists before the window: MainView has no DataContext of its own and
            // the Debug tab reads MainViewModel.Instance while the window is built.
            var mainViewModel = new MainViewModel(AvaloniaPlatform.Instance);
            desktop.MainWindow = new MainWindow { DataContext = mainViewModel };
            desktop.Exit += (sender, args) => AvaloniaPlatform.Instance.RaiseApplicationExit();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
