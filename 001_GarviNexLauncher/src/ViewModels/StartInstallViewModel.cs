/*
 * Holds the folder chosen for a first install, either from the configuration or from a folder
 * picker. The install command raises OnStartInstallation with that folder.
 */
using System.Reactive;
using Avalonia.Platform.Storage;
using GarviNex.Launcher.Views;
using ReactiveUI;

namespace GarviNex.Launcher.ViewModels;

public class StartInstallViewModel : ViewModelBase
{
    private string _installFolder;

    public event StartInstallationEventHandler? OnStartInstallation;

    /// <summary>
    /// RaiseAndSetIfChanged notifies bindings only when the value really changes.
    /// </summary>
    public string InstallFolder { get => _installFolder; set => this.RaiseAndSetIfChanged(ref _installFolder, value); }
    public ReactiveCommand<Unit, Unit> InstallCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectFolderCommand { get; }

    internal StartInstallViewModel(Launcher launcher)
    {
        _installFolder = launcher.Configuration.InstallFolder;
        // The folder is read when the command runs, so the event carries the latest choice.
        InstallCommand = ReactiveCommand.Create(() => this.OnStartInstallation?.Invoke(this, new StartInstallationEventArgs(InstallFolder)));
        SelectFolderCommand = ReactiveCommand.CreateFromTask(this.selectFolder);
    }

    private async Task selectFolder()
    {
        // The picker is opened on MainWindow.Current, so that window must exist before this
        // command runs.
        var folders = await MainWindow.Current.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "Select folder to install GarviNex" });
        // A cancelled picker returns no folders, which keeps the current value.
        if (folders.Count == 1)
        {
            // A folder with no local path also keeps the previous value.
            InstallFolder = folders[0].TryGetLocalPath() ?? InstallFolder;
        }
    }
}
