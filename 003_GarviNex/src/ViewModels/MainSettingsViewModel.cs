using System;
using System.Collections.ObjectModel;
using System.IO;
using Avalonia.Controls.Mixins;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;
using AlvoTro;
using AlvoTro.Config;
using AlvoTro.SCXML;
using AlvoTro.Platform;
using ReactiveUI;
using System.Reactive;
using System.Windows.Input;
using Avalonia.Controls;

namespace GarviNex.ViewModels;

public class MainSettingsViewModel : NavigationViewModelBase
{
    private string _starCitizenFolderError = "";
    private LauncherConfigReader _launcherConfiguration;
    bool autoSaveProfile;

    bool _updateVersionSetting = false;
    private string _ignoreVersionLabel = "";

    public static MainSettingsViewModel? Instance { get; private set; }

    public bool EnableExperimentalXsdValidation
    {
        get => _config.Settings.EnableExperimentalXsdValidation;
        set
        {
            _config.Settings.EnableExperimentalXsdValidation = value;
            this.RaisePropertyChanged();
        }
    }


    const string NAVIGATION_NAME = "Settings";

    public string SelectedVersion
    {
        get => _config.Settings.StarCitizenVersion;
        set
        {
            // update version
            if (_config.Settings.StarCitizenVersion != value)
            {
                _config.Settings.StarCitizenVersion = value;
                if (_config.Settings.StarCitizenVersion == value)
                {
                    _config.WriteConfigXml();
                    this.RaisePropertyChanged();
                    if (MainSettingsUpdated != null)
                    {
                        MainSettingsUpdated(this, new MainSettingsUpdatedEventArgs(nameof(this.SelectedVersion), value));
                    }
                }
            }
        }
    }

    public bool ShowChangeSCVersionWarning
    {
        get => Profile.Instance.IsChanged;
    }

    public ObservableCollection<string> SelectableVersions
    {
        get => new ObservableCollection<string>(AlvoTro.Config.Config.SCVersions);
    }


    public bool AutoSaveProfile
    {
        get => _config.Settings.AutoSaveProfile;
        set
        {
            _config.Settings.AutoSaveProfile = value;
            this.RaisePropertyChanged();
            if (MainSettingsUpdated != null)
            {
                MainSettingsUpdated(this, new MainSettingsUpdatedEventArgs(nameof(this.AutoSaveProfile), value));
            }
        }
    }

    public bool AutoSaveProfileEnabled
    {
        get => !string.IsNullOrEmpty(StarCitizenFolder);
    }

    public string Username
    {
        get => _config.Settings.Username;
        set
        {
            _config.Settings.Username = value;
            this.RaisePropertyChanged();
            if (MainSettingsUpdated != null)
            {
                MainSettingsUpdated(this, new MainSettingsUpdatedEventArgs(nameof(this.Username), value ?? ""));
            }
        }
    }

    public string StarCitizenFolder
    {
        get => _config.Settings.StarCitizenFolder;
        set
        {
            _config.Settings.StarCitizenFolder = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(this.StarCitizenFolderDescription));
            this.RaisePropertyChanged(nameof(this.AutoSaveProfileEnabled));
            if (MainSettingsUpdated != null)
            {
                MainSettingsUpdated(this, new MainSettingsUpdatedEventArgs(nameof(this.StarCitizenFolder), value));
            }
        }
    }

    static string[] PROFILE_PATH = ["LIVE", "USER", "Client", "0", "Controls", "Mappings"];
    static string VALIDATE_STAR_CITIZEN_FOLDER_PROFILE_DIR = Path.Join(PROFILE_PATH);

    public string StarCitizenFolderLabel
    {
        get
        {
            if (StarCitizenFolder.Length <= VALIDATE_STAR_CITIZEN_FOLDER_PROFILE_DIR.Length)
            {
                return "";
            }
            else
            {
                return StarCitizenFolder[..^VALIDATE_STAR_CITIZEN_FOLDER_PROFILE_DIR.Length];
            }
        }
    }

    public string StarCitizenFolderDescription
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(StarCitizenFolderLabel))
            {
                return "Currently set to " + StarCitizenFolderLabel;
            }
            else if (_starCitizenFolderError != "")
            {
                return _starCitizenFolderError;
            }
            else
            {
                return "Locate Star Citizen install location";
            }
        }
    }

    public bool UpdateVersionSetting
    {
        get { return _updateVersionSetting; }
        set { this.RaiseAndSetIfChanged(ref _updateVersionSetting, value); }
    }

    public string IgnoreVersionLabel
    {
        get { return _ignoreVersionLabel; }
        set { this.RaiseAndSetIfChanged(ref _ignoreVersionLabel, value); }
    }

    public ICommand LocateStarCitizenFolderCommand { get; set; }

    public static event MainSettingsUpdatedEventHandler? MainSettingsUpdated;

    private void saveConfig(object sender, MainSettingsUpdatedEventArgs args)
    {
        _config.WriteConfigXml();
    }

    public MainSettingsViewModel(IPlatform platform) : base(platform, NAVIGATION_NAME)
    {
        if (Instance == null)
        {
            Instance = this;
        }
        LocateStarCitizenFolderCommand = ReactiveCommand.Create(locateStarCitizenFolderHandler);

        _navClick = () =>
        {
            MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(MainSettingsViewModel), null, null));
        };
        MainSettingsUpdated += saveConfig;
        _launcherConfiguration = new LauncherConfigReader(platform);
        var versionMuted = _launcherConfiguration.GetMutedUpdate()?.Trim();
        if (!string.IsNullOrEmpty(versionMuted))
        {
            UpdateVersionSetting = true;
            IgnoreVersionLabel = "Opted out of " + versionMuted;

        }
    }

    private async void locateStarCitizenFolderHandler()
    {
        string[] defaultPath = ["C:\\Program Files\\Roberts Space Industries\\StarCitizen", "D:\\Program Files\\Roberts Space Industries\\StarCitizen", "C:\\Roberts Space Industries\\StarCitizen", "D:\\Roberts Space Industries\\StarCitizen"];
        var defaultFolder = "";
        foreach (var dp in defaultPath)
        {
            if (_platform.DirectoryExists(dp))
            {
                defaultFolder = dp;
                break;
            }
        }
        var selectedPath = await _platform.SelectFolderAsync("Navigate Star Citizen install folder", defaultFolder);
        if (selectedPath != null)
        {
            // path the the profile should be
            var profilePath = getInstallFolder(selectedPath);
            if (profilePath != null && _platform.DirectoryExists(profilePath))
            {
                StarCitizenFolder = profilePath;

                this.RaisePropertyChanged(nameof(this.StarCitizenFolderLabel));

                NotifyUser.Success("Success! Star Citizen folder updated");
            }
            else
            {
                _starCitizenFolderError = "Could not find profile location " + profilePath;
                this.RaisePropertyChanged(nameof(this.StarCitizenFolderDescription));
                NotifyUser.Error("Unable to find control profiles in folder " + profilePath);
            }
        }
    }

    /// <summary>
    /// Follows PROFILE_PATH below the given folder and returns the profile folder, or null if it is not found
    /// </summary>
    private string? getInstallFolder(string fromFolder, int index = 0)
    {
        string? rtnValue = null;

        if (_platform.DirectoryExists(fromFolder) == false)
        {
            return rtnValue;
        }
        if (index >= PROFILE_PATH.Length)
        {
            rtnValue = fromFolder;
            return rtnValue;
        }
        foreach (var dir in _platform.DirectoryGetDirectories(fromFolder))
        {
            // dir might be path like C:/Program Files/RSI/StarCitzen/PTU
            // where PROFILE_PATH[INDEX] is PTU 
            if (dir.EndsWith(PROFILE_PATH[index], StringComparison.OrdinalIgnoreCase))
            {
                var dirValue = getInstallFolder(dir, index + 1);
                if (dirValue != null)
                {
                    return dirValue;
                }
            }
        }
        return rtnValue;
    }

    public void SaveUsername(string newUsername)
    {
        Username = newUsername;

        _config.Settings.Username = newUsername;
        if (MainSettingsUpdated != null)
        {
            MainSettingsUpdated(this, new MainSettingsUpdatedEventArgs(nameof(this.Username), newUsername));
        }

    }

    public void StartUpdate()
    {
        _launcherConfiguration.RemoveMutedVersion();
        // current executable of GarviNex
        var executablePath = System.Diagnostics.Process.GetCurrentProcess()?.MainModule?.FileName;
        if (executablePath == null)
        {
            NotifyUser.Error("Please close the application and start it again.");
            return;
        }
        // The launcher has no .exe ending outside Windows.
        var launcherPath = Path.Join(Path.GetDirectoryName(executablePath) ?? "", OperatingSystem.IsWindows() ? "GarviNex Launcher.exe" : "GarviNex Launcher");
#if DEBUG
        if (OperatingSystem.IsWindows())
            launcherPath = @"c:\Program Files\GarviNex\GarviNex Launcher.exe";
#endif
        if (File.Exists(launcherPath))
        {
            System.Diagnostics.Process.Start(launcherPath);
            // start the launcher process
            System.Environment.Exit(0);
        }
        else
        {
            NotifyUser.Error("Unable to restart GarviNex missing GarviNex Launcher.exe");
        }
    }
}
