using Avalonia;
using Avalonia.ReactiveUI;

namespace GarviNex.Launcher;

class Program
{
    // Started with no arguments by the app's "Restart to update" and by shortcuts.
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
