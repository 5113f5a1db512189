using Xunit;
using Xunit.Abstractions;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using GarviNex.Platform;
using GarviNex.ViewModels;
using GarviNex.Views;

[assembly: AvaloniaTestApplication(typeof(GarviNex.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("GarviNex.Tests.AppTestsFirst", "GarviNex.Tests")]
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

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<DesktopApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .With<IStorageProviderFactory>(new App.StandIn.Pickers())
        .UseReactiveUI();

    /// <summary>
    /// The app under a desktop lifetime, as under Program (keyboard input, hotspot pointer and Quit
    /// use its main window); Start makes the window.
    /// </summary>
    class DesktopApp : global::GarviNex.App
    {
        public override void RegisterServices()
        {
            ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            base.RegisterServices();
        }

        public override void OnFrameworkInitializationCompleted()
        {
        }
    }

    static MainWindow? window;

    /// <summary>
    /// Opens the main window once, as App does, and pumps the UI thread until the platform's
    /// start-up has made the main view model ready.
    /// </summary>
    public static MainWindow Start()
    {
        window ??= new MainWindow { DataContext = new MainViewModel(AvaloniaPlatform.Instance) };
        // The one app's desktop lifetime holds the one main window.
        ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow ??= window;
        if (!window.IsVisible)
            window.Show();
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

/// <summary>
/// Runs the app's tests first: the library tests replace the default profile and the launcher
/// tests use the UI dispatcher outside an app, both of which the one main window rests on.
/// </summary>
public class AppTestsFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
        testCollections.OrderBy(collection => !collection.DisplayName.Contains(".App."));
}
