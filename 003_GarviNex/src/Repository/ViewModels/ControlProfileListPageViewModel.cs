/*
 * Backs the profiles page, which has a list of profile files found under the configured Star
 * Citizen folder and a list fetched from the online repository. After the config loads, a
 * background thread checks that folder every second. When the set of file names changes, it
 * rebuilds the local lists on the UI thread and hides the download button of each online item
 * whose id is already on disk. Online fetches run on the thread pool, and a search counter lets
 * only the latest search add its items. Setting CurrentPage raises both visibility flags and
 * pushes or pops the "Browse online" navigation item. Application exit cancels the monitor
 * thread's token.
 */
using System;
using AlvoTro;
using AlvoTro.Platform;
using AlvoTro.Models;
using System.Threading;
using GarviNex.ViewModels;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using AlvoTro.Api.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using Avalonia.Threading;
using AlvoTro.Api.Queries;
using AlvoTro.Api.DTO;
using AlvoTro.Config;
using AlvoTro.Navigation;
using System.IO;
using System.Linq;
using AlvoTro.SCXML;
using Avalonia.Controls;
namespace GarviNex.Repository.ViewModels;

public class ControlProfileListPageViewModel : NavigationViewModelBase
{
    /// <summary>
    /// The monitor sleeps this long before each scan, so a change to the folder shows up about a
    /// second later, plus the time the scan takes.
    /// </summary>
    private const int FILECHECKINTERVALMSEC = 1000;

    /// <summary>
    /// The ConfigLoaded handler uses this flag to start the monitor thread on the first event only,
    /// because a Thread object can be started just once.
    /// </summary>
    private bool _configLoaded = false;

    public enum ControlProfilePage
    {
        Local,
        Online
    }

    // used for detecting when the local profile files change
    private string[]? oldProfiles = null;
    

    private const string NAVIGATION_NAME = "Profiles";

    public ObservableCollection<LocalControlProfile> LocalControlProfiles { get; set; } = new ObservableCollection<LocalControlProfile>();

    public ObservableCollection<ControlProfileListItemViewModel> ControlProfileListItemViewModels => _controlProfileListItemViewModels;
    public ObservableCollection<OnlineControlProfileListItemViewModel> OnlineControlProfileListItemViewModels => _onlineControlProfileListItemViewModels;

    public ReactiveCommand<Unit, Unit> RefreshOnlineProfilesCommand { get; set; }

    private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Holds the ids of local files whose HostedControlProfileId is nonzero. Online items with one
    /// of these ids get their DownloadId cleared.
    /// </summary>
    private List<int> DownloadedProfiles = new List<int>();

    public event ProfileLoadedEventHandler ProfileLoaded;

    public ControlProfilePage CurrentPage
    {
        get => _currentPage;
        // The setter has no equality check, so setting the same page again still raises both flags
        // and re-syncs the navigation stack.
        set
        {
            _currentPage = value;
            this.RaisePropertyChanged(nameof(LocalProfilesVisible));
            this.RaisePropertyChanged(nameof(OnlineProfilesVisible));
            updateNavigation();
        }
    }

    public string OnlineProfilesMessage
    {
        get => _onlineProfilesMessage;
        set => this.RaiseAndSetIfChanged(ref _onlineProfilesMessage, value);
    }

    /// <summary>
    /// The Settings version until the user chooses one; "All" searches every version.
    /// </summary>
    public String FilterStarCitizenVersionSelected
    {
        get => _filterStarCitizenVersionSelected ?? _config.Settings.StarCitizenVersion;
        set => this.RaiseAndSetIfChanged(ref _filterStarCitizenVersionSelected, value);
    }
    /// <summary>
    /// "All" comes first. When it is selected, InitOnlineControlProfiles leaves the query's
    /// SCVersion unset.
    /// </summary>
    public List<String> FilterStarCitizenVersionOptions => ["All",  .. Config.SCVersions];

    private ObservableCollection<ControlProfileListItemViewModel> _controlProfileListItemViewModels = new ObservableCollection<ControlProfileListItemViewModel>(); 
    private ObservableCollection<OnlineControlProfileListItemViewModel> _onlineControlProfileListItemViewModels = new ObservableCollection<OnlineControlProfileListItemViewModel>();

    private ControlProfilePage _currentPage;
    private Thread refreshProfilesThread;
    
    // Remote file search
    private string _onlineProfilesMessage = ""; // status message to view
    private string? _filterStarCitizenVersionSelected;

    // filter
    private string _search = "";
    // counts the searches, so a fetch adds its results only while its search is the last one
    private int _onlineSearch = 0;

    // navigation tree
    public SimpleNavigationItem OnlineProfiles { get; set; } = new SimpleNavigationItem("Browse online");

    public bool LocalProfilesVisible { get => CurrentPage == ControlProfilePage.Local; }

    public bool OnlineProfilesVisible { get => CurrentPage == ControlProfilePage.Online; }

    public void ShowLocalProfiles()
    {
        CurrentPage = ControlProfilePage.Local;
    }

    public void ShowOnlineProfiles()
    {
        CurrentPage = ControlProfilePage.Online;
    }

    /// <summary>
    /// The thread is created here but only started on ConfigLoaded, because each scan reads
    /// StarCitizenFolder from the settings. It receives the cancellation token as its start
    /// argument.
    /// </summary>
    public ControlProfileListPageViewModel(IPlatform platform) : base(platform, NAVIGATION_NAME)
    {
        refreshProfilesThread = new Thread(refreshProfilesRunner);
        refreshProfilesThread.Name = "Profile list file monitor";
        
        platform.ConfigLoaded += (sender, args) =>
        {
            if (!_configLoaded)
            {
                _configLoaded = true;
                refreshProfilesThread.Start(CancellationTokenSource.Token);
            }
        };

        RefreshOnlineProfilesCommand = ReactiveCommand.Create(refreshOnlineProfiles);

        platform.OnApplicationExit += (sender, args) =>
        {
            CancellationTokenSource.Cancel();
        };
    }

    public string Search
    {
        get => _search;
        set => this.RaiseAndSetIfChanged(ref _search, value);
    }

    /// <summary>
    /// Every mount starts a new online fetch, and that fetch replaces whatever the list held
    /// before.
    /// </summary>
    public override void Mounted()
    {
        refreshOnlineProfiles();
    }

   
    /// <summary>
    /// The list is cleared before the fetch starts, and an earlier fetch still running adds nothing
    /// after it, so results from an earlier search never mix with the new ones. The fetch runs off
    /// the calling thread.
    /// </summary>
    private void refreshOnlineProfiles()
    {
        OnlineControlProfileListItemViewModels.Clear();
        
        Dispatcher.UIThread.Invoke(() =>
        {
            OnlineProfilesMessage = "Loading profiles...";
        });
        // Pre-increment gives the first search 1. If a second search starts while fetch 1 is still
        // running, the counter becomes 2 and fetch 1's items fail the check inside
        // InitOnlineControlProfiles.
        var search = ++_onlineSearch;
        _ = Task.Run(() => InitOnlineControlProfiles(search));
    }

    private void refreshProfilesRunner(Object? o)
    {
        // The start argument must be a boxed CancellationToken; any other argument ends the thread
        // at once.
        if (o == null || o.GetType() != typeof(CancellationToken)) return;
        
        CancellationToken cancellationToken = (CancellationToken)o;

        // The loop sleeps before each scan and checks for cancellation only after a full pass, so
        // the thread can outlive the exit request by up to one interval plus one scan.
        do
        {
            DownloadedProfiles = new List<int>();
            Thread.Sleep(FILECHECKINTERVALMSEC);
            // If the folder setting is empty or the folder is missing, the scan is skipped and
            // oldProfiles is kept, so the next scan of an existing folder compares against the
            // last list seen.
            if (!string.IsNullOrEmpty(_platform.Config.Settings.StarCitizenFolder) && _platform.DirectoryExists(_config.Settings.StarCitizenFolder) )
            {
                String[] fileNames = GetLocalProfiles(_config.Settings.StarCitizenFolder);
                bool filesChanged = false;
                if (oldProfiles != null)
                {
                    var currentFiles = new List<string>(fileNames);
                    var previousFiles = new List<string>(oldProfiles);
                    // Sorted copies are compared, so the same names in a different order count as
                    // no change, for example [b.xml, a.xml] against [a.xml, b.xml]. Only names are
                    // compared, so a file edited in place does not trigger a rebuild.
                    filesChanged = !currentFiles.Order().SequenceEqual(previousFiles.Order());
                }
                // The first successful scan always builds the lists because oldProfiles is still
                // null.
                if (oldProfiles == null || filesChanged) {
                    oldProfiles = fileNames;
                    // The lists are bound to the view, so they are rebuilt on the UI thread.
                    Dispatcher.UIThread.Invoke(() => {
                    LocalControlProfiles.Clear();
                    DownloadedProfiles.Clear();
                    ControlProfileListItemViewModels.Clear();
                    foreach (String fileName in fileNames) 
                    {
                        // Each file is parsed twice, once for the list item and once for the
                        // LocalControlProfile. A file that fails to parse is left out of both.
                        ControlProfileListItemViewModel? vm = createListItemFromFileName(fileName);
                        if (vm != null) ControlProfileListItemViewModels.Add(vm); 
                        
                        LocalControlProfile? xml = createLocalControlProfileFromFileName(fileName);
                        if (xml != null) 
                        {
                            // An id of zero marks a profile that did not come from the repository,
                            // so it is not recorded as downloaded.
                            if (xml.HostedControlProfileId != 0)
                            {
                                DownloadedProfiles.Add(xml.HostedControlProfileId);
                            }
                            // This removes the folder prefix and one separator, so with folder
                            // C:\SC the file C:\SC\sub\a.xml becomes sub\a.xml. It relies on every
                            // listed name starting with the folder path. The list items built
                            // above keep the full path.
                            xml.FileName = fileName.Substring(_config.Settings.StarCitizenFolder.Length+1);
                            LocalControlProfiles.Add(xml);
                        }
                    }

                    // refresh the download buttons in the online profile list if applicable
                    foreach(OnlineControlProfileListItemViewModel vm in OnlineControlProfileListItemViewModels)
                    {
                        // An online item whose id is on disk loses its DownloadId. Any other item
                        // gets its id back only if DownloadId is null, and a value that is already
                        // set stays as it is.
                        if (DownloadedProfiles.Contains(vm.ControlProfile.HostedControlProfileId))
                        {
                            vm.DownloadId = null;
                        } else
                        {
                            if (vm.DownloadId == null)
                            {
                                vm.DownloadId = vm.ControlProfile.HostedControlProfileId;
                            }
                        }
                    }
                    });
                }
            }
        } while (!cancellationToken.IsCancellationRequested);
    }

    /// <summary>
    /// The search is recursive and takes every file whatever its extension. A folder's own files
    /// come before the files of its subfolders.
    /// </summary>
    public String[] GetLocalProfiles(String path)
    {
        List<String> fileNames =  _platform.DirectoryGetFiles(path).ToList();
        foreach (String dir in _platform.DirectoryGetDirectories(path)) {
            fileNames.AddRange(GetLocalProfiles(dir));
        }
        return fileNames.ToArray();
    }

    /// <summary>
    /// _search and the version filter are read when the fetch runs, not when the search was
    /// counted. Each item is added in its own UI-thread call, and the counter is compared on the UI
    /// thread at that moment.
    /// </summary>
    public async Task InitOnlineControlProfiles(int search)
    {
        HostedControlProfileQuery query = new HostedControlProfileQuery();
        query.ProfileName = _search;
        if (FilterStarCitizenVersionSelected != "All")
            query.SCVersion = FilterStarCitizenVersionSelected;
        HostedControlProfile[] hostedControlProfiles = await getRemoteProfilesAsync(query);
        foreach (HostedControlProfile p in hostedControlProfiles)
            {
                OnlineControlProfileListItemViewModel viewModel = new OnlineControlProfileListItemViewModel(_platform)
                {
                    ControlProfile = p
                };

                // The command captures this item, so it loads the path that
                // GetOnlineProfileFilePath builds from the item's id, name and author.
                viewModel.LoadCommand = ReactiveCommand.Create(() =>
                {
                    LoadProfile(viewModel);
                });

                Dispatcher.UIThread.Invoke(() => { if (search == _onlineSearch) OnlineControlProfileListItemViewModels.Add(viewModel); });
            }
    }

    /// <summary>
    /// The status message depends on the result. It is cleared when profiles arrive, says there are
    /// none for an empty array, and reports a failure for null. The caller gets the profiles or an
    /// empty array, never null.
    /// </summary>
    private async Task<HostedControlProfile[]> getRemoteProfilesAsync(HostedControlProfileQuery query)
    {
        HostedControlProfile[]? profiles = await _platform.RepositoryService.GetAllHostedControlProfilesAsync(query);
        if (profiles != null && profiles.Length > 0)
        {
            Dispatcher.UIThread.Invoke(() =>
                {
                    OnlineProfilesMessage = "";
                });
            if (profiles.Length == 0)
            {
                OnlineProfilesMessage = "There no online profiles";
            }
            return profiles.ToArray();
        } else if (profiles != null)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                OnlineProfilesMessage = "There no online profiles";
            });
        } else
        {
             Dispatcher.UIThread.Invoke(() =>
            {
                OnlineProfilesMessage = "Unable to retrieve online profiles";
            });
        }
        return [];
    }

    /// <summary>
    /// Returns null when the file is missing, when Profile.Load returns null, or when anything
    /// throws. Otherwise the profile is filled from the parsed data, the file timestamps and the
    /// raw text.
    /// </summary>
    private LocalControlProfile? createLocalControlProfileFromFileName(String fileName)
    {
        if (!_platform.FileExists(fileName)) return null;
        try
        {
            using (Stream xmlstream = _platform.FileOpenRead(fileName))
            {
                DateTime dateCreated = _platform.FileGetCreationTime(fileName);
                DateTime dateLastUpdated = _platform.FileGetLastWriteTime(fileName);

                Profile? profile = Profile.Load(xmlstream);
                // Rewinding makes the raw XML text start from the beginning, wherever Profile.Load
                // left the stream position.
                xmlstream.Position = 0;
                StreamReader tr = new StreamReader(xmlstream);
                String xml = tr.ReadToEnd();
                xmlstream.Dispose();
                if (profile != null)
                {
                    LocalControlProfile lcp = new LocalControlProfile();
                    // An id of zero is what gets a list item an upload command and keeps the
                    // profile out of DownloadedProfiles.
                    lcp.HostedControlProfileId = profile.QUAREBEXId;
                    lcp.ProfileName = profile.ProfileName;
                    lcp.FileName = fileName;
                    lcp.Description = profile.Description;
                    lcp.CreatedDate = dateCreated;
                    lcp.UpdateDate = dateLastUpdated;
                    lcp.Profile = profile;
                    lcp.XML = xml;
                    return lcp;
                }
            }
        } catch (Exception)
        {
            return null;
        }
        return null;
    }
    private ControlProfileListItemViewModel? createListItemFromFileName(String fileName) 
    {
        LocalControlProfile? lcp = createLocalControlProfileFromFileName(fileName);
        if (lcp != null)
        {   
            ControlProfileListItemViewModel vm = new ControlProfileListItemViewModel(_platform)
            {
                ControlProfile = lcp,
                OpenFolderCommand = ReactiveCommand.Create(() => {
                    // A rooted name is used as it is; a relative name is joined to the Star
                    // Citizen folder.
                    string path =  Path.IsPathRooted(fileName) ? fileName : Path.Join(_config.Settings.StarCitizenFolder, fileName);
                    _platform.OpenFolder(path);
                })
            };

            // The command is assigned after the initializer because its lambda refers to vm, which
            // cannot be used inside its own object initializer.
            vm.LoadCommand = ReactiveCommand.Create(() =>
            {
                LoadProfile(vm);
            });

            // add upload command for profiles that are not yet published
            if (vm.ControlProfile.Profile != null && vm.ControlProfile.Profile.QUAREBEXId == 0)
            {
                vm.UploadProfileCommand = ReactiveCommand.Create(() =>
                {
                    StartProfileUpload(vm);
                });
            }
            return vm;
        }
        return null;
    }
    /// <summary>
    /// A local item loads its stored FileName, and an online item loads the download path built
    /// from its id. Any other view model leaves the empty string and gets the error.
    /// </summary>
    private void LoadProfile(ViewModelBase viewModel)
    {
        String? filename = "";
        if (viewModel is ControlProfileListItemViewModel)
        {

            filename = ((ControlProfileListItemViewModel)viewModel).ControlProfile.FileName;
        } else
        if (viewModel is OnlineControlProfileListItemViewModel)
        {
            OnlineControlProfileListItemViewModel vm = (OnlineControlProfileListItemViewModel)viewModel;
            filename = vm.GetOnlineProfileFilePath( vm.ControlProfile );
        }
        if (string.IsNullOrEmpty(filename))
        {
            NotifyUser.Error("Unable to load profile. Missing filename");
            return;
        }
        MainViewModel.Instance.BindingWorkspace.LoadProfileXml(filename);
    }

    /// <summary>
    /// This is async void, so every exception must be caught here; nothing awaits it. An empty
    /// SCVersion is filled from the settings first. On success, an id above zero removes the upload
    /// command from every item with the same FileName and then asks for a link to show.
    /// </summary>
    private async void StartProfileUpload(ControlProfileListItemViewModel listItem) {
        LocalControlProfile profile = listItem.ControlProfile;
        try {
            if (string.IsNullOrEmpty(profile.SCVersion)) profile.SCVersion = _platform.Config.Settings.StarCitizenVersion;
            var hostedProfile = await _platform.RepositoryService.UploadControlProfileAsync(profile);
            if (hostedProfile.HostedControlProfileId > 0) {
                foreach (ControlProfileListItemViewModel vm in ControlProfileListItemViewModels) {
                    if(vm.FileName == listItem.FileName) {
                        vm.UploadProfileCommand = null;
                    }
                }
                var link = await _platform.RepositoryService.GetControlProfileLinkAsync(HostedControlProfileHeaderDTO.ToHostedControlProfile(hostedProfile));
                if (link != null)
                    NotifyUser.Success("Profile was published", "Open " + link, () => UIHelper.OpenBrowser(link));
                else
                    NotifyUser.Success("Profile was published");
            }
            // A refused or failed upload comes back without an id.
            else NotifyUser.Error("Could not publish profile", hostedProfile.Description);
        } catch (HostedControlProfileValidationException vex) {
            // Validation failures show only their message through Show. Every other exception goes
            // to Error.
            NotifyUser.Show("Could not publish profile: " + vex.Message);
        } catch (Exception ex) {
            NotifyUser.Error("Could not publish profile ", ex);
        }
    }

    /// <summary>
    /// Runs the same path as RefreshOnlineProfilesCommand.
    /// </summary>
    public void SearchCommand()
    {
        refreshOnlineProfiles();
    }

    /// <summary>
    /// OnlineProfiles is popped only when it is on top, then pushed again for the Online page.
    /// Repeated switches to Online therefore keep a single copy on top instead of stacking copies.
    /// </summary>
    private void updateNavigation()
    {
        if (_platform.Navigator.Peek() == OnlineProfiles)
        {
            _platform.Navigator.Pop();
        }

        if (CurrentPage == ControlProfilePage.Online)
        {
            _platform.Navigator.Push(OnlineProfiles);
        }
    }

    /// <summary>
    /// Each activation returns to the local page, which also pops the online navigation item.
    /// </summary>
    public override void Activated()
    {
        CurrentPage = ControlProfilePage.Local;
    }

    /// <summary>
    /// Leaving does nothing, so the file monitor keeps running until the application exits.
    /// </summary>
    public override void Leave()
    {
        
    }
}
