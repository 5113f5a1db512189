/*
 * Shows one online repository profile as a list row. The display properties cut the name, author
 * and description to fixed lengths, and the download state comes from whether a file exists at the
 * profile's computed path. Setting ControlProfile also sets DownloadId to the profile's id, which
 * the list page later clears for ids it finds on disk. DownloadCommand fetches the profile through
 * the repository service and then raises IsDownloaded and IsOnline, so the view checks the file
 * again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarviNex.ViewModels;
using ReactiveUI;
using AlvoTro;
using AlvoTro.Platform;
using AlvoTro.Api.Models;
using System.Reactive;
using System.IO;
using Avalonia;
using System.Web;

namespace GarviNex.Repository.ViewModels;

public class OnlineControlProfileListItemViewModel : ViewModelBase
{
    private HostedControlProfile _controlProfile;
    public HostedControlProfile ControlProfile
    {
        get => _controlProfile;
        set
        {
            this.RaiseAndSetIfChanged(ref _controlProfile, value);
            // DownloadId is reset to the id every time a profile is assigned, which brings the
            // download button back until the page's next rebuild clears it.
            this.DownloadId = value.HostedControlProfileId;
        }
    }
    public int? _downloadId = null;
    public int? DownloadId
    {
        get => _downloadId;
        set => this.RaiseAndSetIfChanged(ref _downloadId, value);
    }

    private ReactiveCommand<int, Unit> _downloadCommand;
    private ReactiveCommand<Unit, Unit> _loadCommand;
    
    // holds load folder command and download command
    private bool _buttonsVisible = false;

    public String ProfileName { 
        get
        {
            // A name longer than 30 characters is cut to its first 30, with no ellipsis.
            if (this._controlProfile.ProfileName.Length > 30)
            {
                return this._controlProfile.ProfileName.Substring(0, 30);
            }
            return _controlProfile.ProfileName;
        }
    }

    public String ShortDesc {
        get
        {
            // Example: "First\n\nSecond" becomes "First. . Second", then "First.  Second", then
            // "First. Second".
            string desc = _controlProfile.Description.ReplaceLineEndings(". ").Replace(". .", ". ").Replace("  ", " ");
            // The result is the first 61 characters plus "...", which makes 64 in total.
            if (desc.Length > 64)
            {
                return desc.Substring(0, 61) + "...";
            }
            return desc;
        }
    }

    public string Description { 
        get =>_controlProfile.Description; 
    }
    
    public String Author { 
        get 
        {
            if (_controlProfile.Author.Name.Length > 20)
            {
                return _controlProfile.Author.Name.Substring(0, 20);
            }
            return _controlProfile.Author.Name;
        }
    }
    
    public String Downloads {
        get
        {
            // Counts below 100 show as " < 100" instead of the exact number.
            if (_controlProfile.Downloads < 100)
            {
                return " < 100";
            } else {
                return _controlProfile.Downloads.ToString();
            }
        }
    }
    
    /// <summary>
    /// The file system is checked on every read, so the view only sees a change when this property
    /// is raised again.
    /// </summary>
    public bool IsDownloaded { get => _platform.FileExists(GetOnlineProfileFilePath(_controlProfile)) ; }
    public bool IsOnline { get => !IsDownloaded ; }

    public OnlineControlProfileListItemViewModel(IPlatform platform) : base(platform)
    {
        SetDownloadCommand();
    }

    public ReactiveCommand<int, Unit> DownloadCommand
    {
        get => _downloadCommand;
        set => this.RaiseAndSetIfChanged(ref _downloadCommand, value);
    }

    public ReactiveCommand<Unit, Unit> LoadCommand
    {
        get => _loadCommand;
        set => this.RaiseAndSetIfChanged(ref _loadCommand, value);
    }

    public ReactiveCommand<Unit, Unit> OpenFolderCommand { get; set; }

    
    public bool ButtonsVisible
    {
        get => _buttonsVisible;
        set => _ = this.RaiseAndSetIfChanged(ref _buttonsVisible, value);
    }

    public void ShowButtons()
    {
        this.ButtonsVisible = true;
    }

    public void HideButtons()
    {
        this.ButtonsVisible = false;
    }

    public void SetDownloadCommand()
    {
        DownloadCommand = ReactiveCommand.CreateFromTask<int>(DownloadProfile); 
    }

    private async Task DownloadProfile(int id)
    {
        try {
            // If the download throws, the error is shown and the two properties are not raised.
            await _platform.RepositoryService.DownloadControlProfileAsync(id);
            this.RaisePropertyChanged(nameof(IsDownloaded));
            this.RaisePropertyChanged(nameof(IsOnline));
        } catch (Exception ex) {
            NotifyUser.Error("Unable to download profile", ex);
        }
    }

     /// <summary>
     /// The path is &lt;StarCitizenFolder&gt;/GarviNex/downloads/&lt;id&gt;/&lt;name by
     /// author&gt;.xml. Putting each profile in a folder named by its id keeps profiles with the
     /// same name apart.
     /// </summary>
     public String GetOnlineProfileFilePath(HostedControlProfile profile)
    {
        String downloadFolder = Path.Join(_platform.Config.Settings.StarCitizenFolder,"GarviNex","downloads", profile.HostedControlProfileId.ToString());
        String filename = FilenameHelper.GetValidFilename(profile.ProfileName + " by " + profile.Author.Name + ".xml");
        return Path.Join(downloadFolder,filename);
    }
}
