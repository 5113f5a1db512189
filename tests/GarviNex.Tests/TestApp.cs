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
// One application and dispatcher for all tests, as the one main window TestApp keeps needs.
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
            // The keyboard and mouse find the window to listen to while the platform starts.
            DesktopLifetime(true);
            window.Show();
            WaitFor(() => MainViewModel.Instance?.Ready == true && AvaloniaPlatform.Instance.SystemMessage == "Ready");
            DesktopLifetime(false);
        }
        WaitFor(() => MainViewModel.Instance?.Ready == true && AvaloniaPlatform.Instance.SystemMessage == "Ready");
        return window;
    }

    /// <summary>
    /// Puts the app into the desktop lifetime Program runs it in, or out again: through it
    /// MainWindow.GetMainWindow() finds the window. The headless session sets none and refuses one
    /// once started. A test that puts it in takes it out again, as code that sees a desktop
    /// lifetime waits for the UI thread, which runs no jobs outside [AvaloniaFact] tests.
    /// </summary>
    public static void DesktopLifetime(bool on)
    {
        typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(Application.Current, on ? new ClassicDesktopStyleApplicationLifetime { MainWindow = window } : null);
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
