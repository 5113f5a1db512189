using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reflection;
using GarviNex.Launcher;
using GarviNex.Launcher.Models;
using GarviNex.Launcher.ViewModels;
using Xunit;

namespace GarviNex.Tests.Launcher;

/// <summary>
/// Tests in this collection run one at a time, because they set XDG_DATA_HOME and swap the Avalonia
/// application's lifetime, both process-wide.
/// </summary>
[CollectionDefinition("launcher", DisableParallelization = true)]
public class LauncherCollection { }

/// <summary>
/// The server stand-in on a free loopback port, serving release 1.9.0 and 1.10.0 and beta 2.0.0:
/// packages of a stand-in app that writes its version into "started" when run.
/// </summary>
public class UpdateServer : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("updates").FullName;
    public readonly string Url = RepositoryStandIn.FreeUrl();
    private readonly RepositoryStandIn _server;

    public UpdateServer()
    {
        // On the release channel 1.10.0 must win over 1.9.0, and 2.0.0 sits on a separate beta
        // channel.
        Package("release", "1.9.0");
        Package("release", "1.10.0");
        Package("beta", "2.0.0");
        // The server starts only after all packages are on disk.
        _server = new RepositoryStandIn(Url, "--versions", Folder);
    }

    private void Package(string channel, string version)
    {
        var app = Directory.CreateTempSubdirectory("app").FullName;
        // The fake app is a shell script that writes its version into a started file beside
        // itself.
        File.WriteAllText(Path.Join(app, "GarviNex.Shared"), $"#!/bin/sh\necho {version} > \"$(dirname \"$0\")/started\"\n");
        // Mode 0755: the owner can read, write and execute, while group and others can read and
        // execute.
        File.SetUnixFileMode(Path.Join(app, "GarviNex.Shared"), (UnixFileMode)0b111_101_101);
        // Big enough to be cancelled while it downloads.
        File.WriteAllBytes(Path.Join(app, "payload"), new byte[5_000_000]);
        var folder = Directory.CreateDirectory(Path.Join(Folder, channel)).FullName;
        // Without compression, the five megabytes of zeros keep their full size in the download.
        using (var file = new GZipStream(File.Create(Path.Join(folder, $"GarviNex-{version}.tar.gz")), CompressionLevel.NoCompression))
            TarFile.CreateFromDirectory(app, file, false);
        // The .txt file beside each package is its change log, shown on the confirm screen.
        File.WriteAllText(Path.Join(folder, $"GarviNex-{version}.tar.gz.txt"), "Changes in " + version);
        Directory.Delete(app, true);
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// The launcher's jobs through its view models, with launcher.conf (XDG_DATA_HOME) and the install
/// folder in a temporary folder.
/// </summary>
[Collection("launcher")]
public class LauncherTests : IClassFixture<UpdateServer>, IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("launcher").FullName;
    private readonly string? _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly UpdateServer _server;
    // The app tests give the shared Avalonia application a desktop lifetime; the launcher would
    // shut that down, so it runs here without one, as it does outside its window.
    private static readonly FieldInfo lifetime = typeof(Avalonia.Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
    /// <summary>
    /// This holds the lifetime found at construction, to be put back in Dispose; it is null when no
    /// Avalonia application exists.
    /// </summary>
    private readonly object? _lifetime = Avalonia.Application.Current == null ? null : lifetime.GetValue(Avalonia.Application.Current);
    private string install => Path.Join(_root, "install");
    private string confFile => Path.Join(_root, "data", "GarviNex", "launcher.conf");

    public LauncherTests(UpdateServer server)
    {
        _server = server;
        // The launcher finds its conf under this folder, in GarviNex/launcher.conf, which is
        // confFile.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Join(_root, "data"));
        if (Avalonia.Application.Current != null) lifetime.SetValue(Avalonia.Application.Current, null);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        if (Avalonia.Application.Current != null) lifetime.SetValue(Avalonia.Application.Current, _lifetime);
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Sets up a preinstalled app that writes old when run, plus a conf stating the installed and
    /// muted versions.
    /// </summary>
    private void Installed(string version, string muted = "")
    {
        Directory.CreateDirectory(install);
        File.WriteAllText(Path.Join(install, "GarviNex.Shared"), "#!/bin/sh\necho old > \"$(dirname \"$0\")/started\"\n");
        File.SetUnixFileMode(Path.Join(install, "GarviNex.Shared"), (UnixFileMode)0b111_101_101);
        Conf($"INSTALLEDVERSION={version}\nMUTEUPDATE={muted}\n");
    }

    private void Conf(string lines, string? repository = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(confFile)!);
        File.WriteAllText(confFile, $"REPOSITORY={repository ?? _server.Url}\nINSTALLFOLDER={install}\n" + lines);
    }

    /// <summary>
    /// Returns null until an app has run, then the version the started script wrote, or old for the
    /// preinstalled app.
    /// </summary>
    private string? Started() => File.Exists(Path.Join(install, "started")) ? File.ReadAllText(Path.Join(install, "started")).Trim() : null;

    /// <summary>The screen once start() had time to ask the server (in a test, decline() does nothing).</summary>
    private static ViewModelBase? ScreenAfterStart()
    {
        // A fixed one-second wait gives the launcher time to ask the server; null means no screen
        // was shown.
        var vm = new MainWindowViewModel();
        Thread.Sleep(1000);
        return vm.CurrentViewModel;
    }

    /// <summary>
    /// Polls every 50 ms and fails the test after 20 seconds.
    /// </summary>
    public static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
            Thread.Sleep(50);
        }
    }

    [Fact]
    public void NotInstalled_InstallInstallsNewestAndStartsIt()
    {
        // A conf without INSTALLEDVERSION means nothing is installed, so the install screen comes
        // up showing the conf's install folder.
        Conf("");
        var vm = new MainWindowViewModel();
        Until(() => vm.CurrentViewModel is StartInstallViewModel);
        Assert.Equal(install, vm.StartInstallViewModel.InstallFolder);

        vm.StartInstallViewModel.InstallCommand.Execute().Subscribe();

        // The install is done once the newest release has run and progress has reached 100.
        Until(() => Started() != null && vm.InstallViewModel.Progress == 100);
        Assert.Equal("1.10.0", Started());
        Assert.Contains("INSTALLEDVERSION=1.10.0", File.ReadAllText(confFile));
    }

    [Fact]
    public void NewerVersion_ConfirmShowsChangelogAndUpdateInstallsIt()
    {
        Installed("1.9.0");
        var vm = new MainWindowViewModel();
        Until(() => vm.CurrentViewModel is ConfirmUpdateViewModel);
        Assert.Equal("GarviNex 1.10.0 is available. Upgrade?", vm.ConfirmUpdateViewModel.UpdateText);
        Assert.Equal("Changes in 1.10.0", vm.ConfirmUpdateViewModel.ChangeLog);

        vm.ConfirmUpdateViewModel.Confirm();

        Until(() => Started() != null);
        Assert.Equal("1.10.0", Started());
    }

    [Fact]
    public void NotNow_MutesTheVersionAndStartsTheApp()
    {
        Installed("1.9.0");
        var vm = new MainWindowViewModel();
        Until(() => vm.CurrentViewModel is ConfirmUpdateViewModel);

        // Declining starts the installed app and mutes 1.10.0, so the next start shows no screen.
        vm.ConfirmUpdateViewModel.Cancel();

        Until(() => Started() != null);
        Assert.Equal("old", Started());
        Assert.Equal("1.10.0", new Configuration(new RemoteRepository()).MutedVersion);
        Assert.Null(ScreenAfterStart());
    }

    [Fact]
    public async Task UpToDateOrServerDown_NoScreenIsShown()
    {
        // When the app is up to date there is nothing to offer.
        Installed("1.10.0");
        Assert.Null(ScreenAfterStart());

        Installed("1.9.0");
        // With the repository at loopback port 1 the launcher gets no newest version and shows no
        // screen.
        Conf("INSTALLEDVERSION=1.9.0\n", "http://127.0.0.1:1/");
        Assert.Null(await new RemoteRepository().GetNewestVersion(["release"]));
        Assert.Null(ScreenAfterStart());
    }

    /// <summary>A desktop lifetime whose members do nothing, so decline() goes on to start the app.</summary>
    public class LifetimeStandIn : DispatchProxy
    {
        /// <summary>
        /// Every call returns null, including the ones that would shut down or show anything.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => null;
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void UpToDate_StartsTheInstalledApp()
    {
        Installed("1.10.0");
        // With this do-nothing lifetime, the up-to-date path goes on and starts the installed app.
        lifetime.SetValue(Avalonia.Application.Current, DispatchProxy.Create<Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime, LifetimeStandIn>());
        var vm = new MainWindowViewModel();
        TestApp.WaitFor(() => Started() != null);
        Assert.Equal("old", Started());
        Assert.Null(vm.CurrentViewModel);
    }

    [Fact]
    public void NoInstalledVersion_TheAppsDllGivesItAndTheSameVersionIsNotOffered()
    {
        // With INSTALLEDVERSION empty, the version comes from the copied GarviNex.Shared.dll.
        // Channel "one" serves only an empty 1.0.0 package, and the absence of a screen shows it
        // is not offered.
        Installed("");
        File.Copy(typeof(GarviNex.LauncherConfigReader).Assembly.Location, Path.Join(install, "GarviNex.Shared.dll"));
        File.WriteAllText(Path.Join(Directory.CreateDirectory(Path.Join(_server.Folder, "one")).FullName, "GarviNex-1.0.0.tar.gz"), "");
        Conf("UPDATECHANNELS=one\n");
        Assert.Null(ScreenAfterStart());
    }

    [Fact]
    public void CancelDuringInstall_ShowsCancelledAndLaunchStartsTheInstalledApp()
    {
        Installed("1.9.0");
        var vm = new MainWindowViewModel();
        Until(() => vm.CurrentViewModel is ConfirmUpdateViewModel);
        // The install view model is taken before confirming, so its handler sees the download
        // start.
        var install = vm.InstallViewModel;
        var cancelled = false;
        install.PropertyChanged += (_, e) =>
        {
            // The user presses Cancel while it downloads.
            if (e.PropertyName == nameof(InstallViewModel.Progress) && install.Progress > 0 && !cancelled)
            {
                // The flag makes the cancel run only once, even though progress keeps changing.
                cancelled = true;
                install.CancelUpdateCommand.Execute().Subscribe();
            }
        };

        vm.ConfirmUpdateViewModel.Confirm();

        Until(() => install.ProgressFormat == "Update cancelled");
        Assert.True(install.LaunchButtonVisible);
        install.LaunchCommand.Execute().Subscribe();
        Until(() => Started() != null);
        Assert.Equal("old", Started());
        // After the cancel, the conf still names 1.9.0 and launching runs the old app.
        Assert.Contains("INSTALLEDVERSION=1.9.0", File.ReadAllText(confFile));
    }

    /// <summary>The Linux launcher with an elevated step that notes whether it ran on the UI thread.</summary>
    class ElevatedStandIn() : LinuxLauncher(new Configuration(new RemoteRepository()), new RemoteRepository())
    {
        /// <summary>
        /// This stays null until RunElevated is called.
        /// </summary>
        public bool? OnUiThread;

        protected override bool RunElevated(string package)
        {
            OnUiThread = Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
            // Reports success without installing anything.
            return true;
        }
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void ElevatedInstall_StartedOnTheUiThreadRunsOffIt()
    {
        Installed("1.9.0");
        var launcher = new ElevatedStandIn();
        var done = false;
        launcher.OnInstallationUpdate += (_, e) => done = e.IsComplete;
        // The call is made on the UI thread under AvaloniaFact, but the elevated step must run off
        // it.
        launcher.StartElevatedInstallation(QUAREBEXVersion.FromUrlString(_server.Url + "versions/release/GarviNex-1.10.0.tar.gz")!);
        TestApp.WaitFor(() => done);
        Assert.False(launcher.OnUiThread);
    }

    [Fact]
    public void Versions_CompareByNumberAndNamesWithoutVersionAreSkipped()
    {
        var v19 = QUAREBEXVersion.FromUrlString("http://127.0.0.1:5080/versions/release/GarviNex-1.9.0.tar.gz")!;
        var v110 = QUAREBEXVersion.FromUrlString("/opt/versions/release/GarviNex-1.10.0.tar.gz")!;
        // 1.9.0 sorts below 1.10.0 because the numbers compare as numbers, 9 < 10, and not as
        // text.
        Assert.True(v19 < v110);
        Assert.Equal("release", v19.Channel);
        // A URL without a package name yields null, and ParseList keeps only the one package line
        // of the two.
        Assert.Null(QUAREBEXVersion.FromUrlString("http://127.0.0.1:5080/versions/release/notes"));
        Assert.Single(new RemoteRepository().ParseList("http://h/versions/release/notes\nhttp://h/versions/release/GarviNex-1.2.3.tar.gz\n"));
    }

    [Fact]
    public void MutedVersion_IsWrittenInTheFormTheAppReads()
    {
        Installed("1.9.0");
        var launcher = new LinuxLauncher(new Configuration(new RemoteRepository()), new RemoteRepository());
        // Muting through the launcher must write MUTEUPDATE in the form that the app's reader
        // reads back as 1.10.0.
        launcher.RejectVersion(QUAREBEXVersion.FromUrlString(_server.Url + "versions/release/GarviNex-1.10.0.tar.gz")!);

        var reader = new GarviNex.LauncherConfigReader(null!);
        Assert.Equal("1.10.0", reader.GetMutedUpdate());
        reader.RemoveMutedVersion();
        var configuration = new Configuration(new RemoteRepository());
        Assert.Equal("", configuration.MutedVersion);
        Assert.Equal(install, configuration.InstallFolder);

        // Written by hand: CRLF endings, a blank line, a value holding '='.
        File.WriteAllText(confFile, $"MUTEUPDATE=1.10.0\r\n\r\nREPOSITORY={_server.Url}?a=b\r\n");
        Assert.Equal("1.10.0", reader.GetMutedUpdate());
        reader.RemoveMutedVersion();
        // Clearing keeps the CRLF ends, the blank line and the REPOSITORY line exactly as written;
        // only the muted value is removed.
        Assert.Equal($"MUTEUPDATE=\r\n\r\nREPOSITORY={_server.Url}?a=b\r\n", File.ReadAllText(confFile));
        // The line is split at its first '=' only, so ?a=b stays in the repository URL.
        Assert.Equal($"{_server.Url}?a=b", new Configuration(new RemoteRepository()).Repository);
    }
}
