using Xunit;
using System.Runtime.CompilerServices;
using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using GarviNex.Platform;
using GarviNex.ViewModels;
using GarviNex.Views;

[assembly: AvaloniaTestApplication(typeof(GarviNex.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// One app per test process (AvaloniaPlatform and MainViewModel are static): one application and dispatcher for all tests.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace GarviNex.Tests;

/// <summary>
/// The app as Program builds it, on the headless platform; the user folder is a temporary one.
/// </summary>
public static class TestApp
{
    public static readonly string Home = Path.Join(Path.GetTempPath(), "garvinex-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void UseTemporaryUserFolder()
    {
        // GetFolderPath gives "" for a folder that does not exist.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Join(Home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Join(Home, "config")).FullName);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<global::GarviNex.App>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions())
        .UseReactiveUI();

    static MainWindow? window;

    /// <summary>
    /// Opens the main window once, as App does, and pumps the UI thread until the platform's
    /// start-up has made the main view model ready.
    /// </summary>
    public static MainWindow Start()
    {
        if (window == null)
        {
            window = new MainWindow { DataContext = new MainViewModel(AvaloniaPlatform.Instance) };
            window.Show();
        }
        // The desktop lifetime Program runs the app in, which the headless session (a new
        // application per test) does not set and whose setter refuses it now: through it
        // MainWindow.GetMainWindow() finds the window, so keyboard and mouse listen to its input.
        typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        WaitFor(() => MainViewModel.Instance?.Ready == true && AvaloniaPlatform.Instance.SystemMessage == "Ready");
        return window;
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > until)
                throw new TimeoutException("condition not met in time");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Dispatcher.UIThread.RunJobs();
    }
}
