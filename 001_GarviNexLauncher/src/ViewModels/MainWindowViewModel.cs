/*
 * Builds the launcher's objects at construction: a remote repository, a configuration backed by
 * it, a launcher for the current platform, and the three screen view models, whose events are
 * wired back here. start then picks the first screen. With no installed version it shows the
 * install screen, with a strictly newer unmuted version it shows the confirm screen, and otherwise
 * it launches the installed program and shuts down. A confirmed update or fresh install first
 * checks that the install folder is writable and falls back to an elevated installation when
 * access is denied.
 */
using System;
using System.IO;
using System.Reactive;
using System.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using GarviNex.Launcher.Repository;
using ReactiveUI;
using System.Runtime.InteropServices;
using GarviNex.Launcher.Models;

namespace GarviNex.Launcher.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    private Screen _screen;
    private InstallViewModel _installViewModel;
    private StartInstallViewModel _startInstallViewModel;
    private ConfirmUpdateViewModel _confirmUpdateViewModel;
    private ViewModelBase _currentViewModel;
    private Launcher _launcher;
    private Configuration _configuration;
    private IRepository _repository;
    private string _title = "";

    public ReactiveCommand<Unit, Unit> CommandCloseLauncher { get; set; }
    public bool InstallScreen => _screen == Screen.Install;
    public bool UpdateScreen => _screen == Screen.Update;
    public InstallViewModel InstallViewModel { get => _installViewModel; set => this.RaiseAndSetIfChanged(ref _installViewModel, value); }
    public StartInstallViewModel StartInstallViewModel => _startInstallViewModel;
    public ConfirmUpdateViewModel ConfirmUpdateViewModel => _confirmUpdateViewModel;
    public ViewModelBase CurrentViewModel { get => _currentViewModel; set => this.RaiseAndSetIfChanged(ref _currentViewModel, value); }
    public string Title { get => _title; set => this.RaiseAndSetIfChanged(ref _title, value); }
    public string BuildTime { get => "Version " + Helper.GetAssemblyVersion(null) + ", built " + Helper.GetBuildTime(); }

    public MainWindowViewModel()
    {
        _repository = new RemoteRepository();
        _configuration = new Configuration(_repository);

        // Closes only under a classic desktop lifetime. Otherwise executing the command does
        // nothing.
        CommandCloseLauncher = ReactiveCommand.Create(() =>
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.Shutdown();
            }
        });
        if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // On Windows the configured install folder is used exactly as stored.
            _launcher = new WindowsLauncher(_configuration, _repository);
        }
        else if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // The default folder is applied only when none is configured, giving "/opt/GarviNex".
            if(string.IsNullOrWhiteSpace(_configuration.InstallFolder))
            {
                const string defaultInstallFolder = "/opt/";
                _configuration.InstallFolder = Path.Join(defaultInstallFolder, "GarviNex");
            }
            _launcher = new LinuxLauncher(_configuration, _repository);
        }
        else if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS throws here, before the null check. Any other platform leaves _launcher null
            // and reaches the generic exception below.
            throw new NotImplementedException();
        }
        if(_launcher == null)
        {
            throw new Exception("Could not launch program on this platform");
        }
        // All three view models share one launcher. Handlers are attached before start so the
        // confirm and install screens are wired before either can be shown.
        _installViewModel = new InstallViewModel(_launcher);
        _startInstallViewModel = new StartInstallViewModel(_launcher);
        _confirmUpdateViewModel = new ConfirmUpdateViewModel(_launcher);
        _confirmUpdateViewModel.OnConfirm += this.startUpdate;
        _confirmUpdateViewModel.OnReject += this.rejectUpdate;
        _startInstallViewModel.OnStartInstallation += this.startInstallation;

        // start is async void. The constructor returns at its first await, so the screen may be
        // chosen after construction, and its exceptions do not reach the caller.
        this.start();
    }

    private void decline()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The installed program is launched only inside a desktop lifetime, after shutdown has
            // been requested.
            desktop.Shutdown();
            _launcher.Launch();
        }
    }

    private async void startUpdate(object sender, ConfirmUpdateEventArgs args)
    {
        // This is reached when startInstallation finds no newest version, since it forwards a null
        // version.
        if(args.Version == null)
        {
            _launcher.Logger.WriteLine("Starting update but missing version - cancelling");
            await _launcher.CancelUpdate();
            return;
        }

        QUAREBEXVersion nextVersion = args.Version;

        try
        {
            // Writing and deleting a probe file makes a missing write permission surface as
            // UnauthorizedAccessException, caught below, before any work starts. A missing folder
            // only logs and leaves the current screen.
            if (_repository.DirectoryExists(_configuration.InstallFolder))
            {
                var tempFilePath = Path.Join(_configuration.InstallFolder, "test.txt");
                using(Stream stream = _repository.FileOpenWrite(tempFilePath))
                {
                    stream.WriteByte(1);
                    stream.Close();
                }
                _repository.FileDelete(tempFilePath);
            }
            else
            {
                _launcher.Logger.WriteLine("QUAREBEX not installed? - should be in '" + _configuration.InstallFolder + "'");
                return;
            }


            // Nothing is installed when the version object carries no version number.
            if (nextVersion != null && nextVersion.Version != null)
            {
                _launcher.Logger.WriteLine("Preparing to install version " + nextVersion.Version.ToString());
                this.showProgress();
                // The async lambda returns at its first await, so the thread ends early and
                // installation continues wherever InstallVersion resumes. The catch below covers
                // only the probe and the thread start.
                var updateThread = new Thread(async () =>
                {
                    await _launcher.InstallVersion(nextVersion);
                });
                updateThread.Start();
            }

        }
        catch (UnauthorizedAccessException)
        {
            // Access denied by the probe switches to an elevated installation, with the progress
            // screen shown first.
            _launcher.Logger.WriteLine("Need elevated rights to perform update");
            if (nextVersion != null)
            {
                this.showProgress();
                _launcher.StartElevatedInstallation(nextVersion);
            }
        }
    }

    /// <summary>
    /// A fresh install: the newest version into the chosen folder, the same steps as an update.
    /// </summary>
    private async void startInstallation(object sender, StartInstallationEventArgs args)
    {
        // The chosen folder is saved before the newest version is fetched, so it stays recorded
        // even if no version is found.
        _configuration.InstallFolder = args.InstallFolder;
        _configuration.Save();
        QUAREBEXVersion? newVersion = await _repository.GetNewestVersion(_configuration.UpdateChannels);
        try
        {
            // When creating the folder is denied, the steps below hand the whole installation to
            // the elevated path.
            _repository.CreateDirectory(args.InstallFolder);
        }
        catch (UnauthorizedAccessException)
        {
            // The elevated installer creates the folder.
            if (newVersion != null)
            {
                this.showProgress();
                _launcher.StartElevatedInstallation(newVersion);
            }
            return;
        }
        // This reuses the update path, so the new folder is probed for write access the same way.
        this.startUpdate(sender, new ConfirmUpdateEventArgs(newVersion));
    }

    private void rejectUpdate(object sender, ConfirmUpdateEventArgs args)
    {
        // Events without a version do nothing. Otherwise the version is marked rejected, the
        // installed program starts, and the launcher closes.
        if (args.Version != null)
        {
            _launcher.RejectVersion(args.Version);
            _launcher.Launch();
            this.CommandCloseLauncher.Execute().Subscribe();
        }
    }

    private async void start()
    {
        // A null version means nothing is installed yet.
        var currentVersion = _launcher.GetCurrentVersion();
        if(currentVersion == null)
        {
            this.showInstall();
            return;
        }

        QUAREBEXVersion? newVersion = await _repository.GetNewestVersion(_configuration.UpdateChannels);
        if (newVersion != null)
        {
            // Only a strictly newer version prompts. Equal or older versions show no screen and
            // start the installed app below.
            if (currentVersion < newVersion && newVersion.Version?.ToString() != _configuration.MutedVersion)
            {
                _confirmUpdateViewModel.Version = newVersion;
                // The changelog is awaited before the screen changes, so the confirm screen opens
                // with it filled in.
                _confirmUpdateViewModel.ChangeLog = await _repository.GetVersionChangeLog(newVersion);
                this.showConfirm();
                return;
            }
        }
        // Up to date, muted, or the repository can't be reached.
        this.decline();
    }

    private void showInstall()
    {
        Title = "GarviNex Installation";
        this.CurrentViewModel = _startInstallViewModel;
    }

    private void showConfirm()
    {
        Title = "Confirm update";
        this.CurrentViewModel = _confirmUpdateViewModel;
    }

    private void showProgress()
    {
        // Both the normal and elevated paths call this before installing, so the progress view,
        // already subscribed to the launcher, is visible when updates arrive.
        Title = "Installing...";
        this.CurrentViewModel = _installViewModel;
    }
}
