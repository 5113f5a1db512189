/*
 * Backs the profile settings screen: it lists the devices of the current local profile as rows,
 * lets the user renumber, add and remove them, and uploads, shares or deletes the profile's online
 * copy through the platform's repository service. Setting CurrentProfile rebuilds the rows and the
 * per-type counts in deviceCounts, which every renumbering, removal and button-state update reads.
 * The online metadata lives in one HostedControlProfile object that the name, description and
 * revision properties read and write directly. That object is replaced when server details load
 * for the Info page or when a first online save gets an id. Upload results are written back to the
 * local profile's QUAREBEXId and saved through MainViewModel.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using GarviNex.Converters;
using GarviNex.Helpers;
using AlvoTro;
using AlvoTro.Api.DTO;
using AlvoTro.Api.Models;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Navigation;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;

namespace GarviNex.ViewModels;

public class ProfileSettingsViewModel : NavigationViewModelBase
{
    /// <summary>
    /// Maps the profile's device type strings to detector types; strings not in the table are
    /// looked up as DeviceType.Unknown.
    /// </summary>
    private static Dictionary<string, DeviceType> stringTypeToDeviceType = new()
    {
        { "joystick", DeviceType.Joystick },
        { "gamepad", DeviceType.Gamepad },
        { "keyboard", DeviceType.Keyboard },
        { "mouse", DeviceType.Mouse },
    };

    private ShorterWritePath shorterWritePath = new ShorterWritePath();
    private Profile _currentProfile;
    private HostedControlProfile _hostedControlProfile;
    private string _starCitizenVersion;
    private string _uploadMessage;
    private string _profileLink;
    private ProfileSettingsPage _currentPage;
    private ObservableCollection<ProfileDevicesViewModel> profileDevicesViewModels;
    private ObservableCollection<ProfileDetectedDeviceViewModel> detectedDevicesViewModels;
    private string importCommand;
    private int _selectedVisibility;
    /// <summary>
    /// Number of rows per device type string in the current profile; it is also the highest
    /// instance number a row of that type may take.
    /// </summary>
    private Dictionary<string, int> deviceCounts;
    
    public Profile CurrentProfile
    {
        get => _currentProfile;
        set
        {
            // Another profile has no online record until its own is loaded, so an upload of it
            // never replaces the record of the profile shown before.
            if (value != _currentProfile)
                _hostedControlProfile.HostedControlProfileId = 0;
            // InitFromProfile runs even when the same profile is set again, so the rows and counts
            // are rebuilt on every set.
            this.RaiseAndSetIfChanged(ref _currentProfile, value);
            InitFromProfile(_currentProfile);
            
            // A default profile or no profile gets no copy command, so the copy action is
            // unavailable; any other profile gets the command built in the constructor.
            if (_currentProfile == null || _currentProfile.IsDefaultProfile)
            {
                CopyToClipboardCommand = null;
            }
            else
            {
                CopyToClipboardCommand = copyToClipboardCommand;
                if (!string.IsNullOrEmpty(_currentProfile.WritePath))
                {
                    var shorter = shorterWritePath.ConvertWritePathToShorter(_currentProfile.WritePath);
                    // The copy command puts this string, with the shortened write path in quotes,
                    // on the clipboard; with an empty WritePath the previous text stays.
                    ImportCommand = $"pp_rebindKeys \"{shorter}\"";
                }
            }
        }
    }
    
    /// <summary>
    /// Reads from the hosted profile object, so it changes whenever that object is replaced or its
    /// id is reset.
    /// </summary>
    public int ProfileId => _hostedControlProfile.HostedControlProfileId;
    
    public string ProfileName
    {
        get => _hostedControlProfile.ProfileName;
        set
        {
            // Writes straight into the hosted profile object, so the value goes into the next
            // UploadProfileCommand without a separate copy step.
            _hostedControlProfile.ProfileName = value;
            this.RaisePropertyChanged(nameof(ProfileName));
        }
    }
    
    public string ProfileDescription
    {
        get => _hostedControlProfile.Description;
        set
        {
            _hostedControlProfile.Description = value;
            this.RaisePropertyChanged(nameof(ProfileDescription));
        }
    }
    
    public int ProfileRevision
    {
        get => _hostedControlProfile.Revision;
        
        set
        {
            _hostedControlProfile.Revision = value;
            this.RaisePropertyChanged(nameof(ProfileRevision));
        }
    }
    
    public string StarCitizenVersion
    {
        get => _starCitizenVersion;
        set => this.RaiseAndSetIfChanged(ref _starCitizenVersion, value);
    }
    
    public string UploadMessage
    {
        get => _uploadMessage;
        set => this.RaiseAndSetIfChanged(ref _uploadMessage, value);
    }
    
    public string ProfileLink
    {
        get => _profileLink;
        set => this.RaiseAndSetIfChanged(ref _profileLink, value);
    }

    private void setMetaData(System.Action setter)
    {
        // The setter runs only when a hosted profile object exists.
        if (_hostedControlProfile != null)
        {
            setter();
            if (CurrentProfile != null && !string.IsNullOrEmpty(CurrentProfile.WritePath))
            {
                _ = Task.Run(async () =>
                {
                });
            }
        }
    }

    public ProfileSettingsPage CurrentPage 
    {
        get => _currentPage;
        set
        {
            // InfoVisible and DevicesVisible derive from the page, so both are raised on every
            // set, even an unchanged one, and the navigation stack is adjusted to match.
            _currentPage = value;
            this.RaisePropertyChanged(nameof(InfoVisible));
            this.RaisePropertyChanged(nameof(DevicesVisible));
            updateNavigation();
        }
    }
    
    /// <summary>
    /// A positive QUAREBEXId means the profile has an online record; zero means it was never uploaded or
    /// was deleted.
    /// </summary>
    public bool IsOnlineDeletable => _currentProfile.QUAREBEXId > 0;
    public bool InfoVisible => CurrentPage == ProfileSettingsPage.Info;
    public bool DevicesVisible => CurrentPage == ProfileSettingsPage.Devices;

    public enum ProfileSettingsPage
    {
        Devices,
        Info,
    }
    
    /// <summary>
    /// The page switches at once and the online details load afterwards; exceptions from the load
    /// are not caught here.
    /// </summary>
    public async void ShowInfoPage()
    {
        CurrentPage = ProfileSettingsPage.Info;
        await initHostedControlProfile();
    }

    public void ShowDevicesPage()
    {
        CurrentPage = ProfileSettingsPage.Devices;
    }

    private const string NAVIGATION_NAME = "Properties";

    /// <summary>
    /// Collections and a blank hosted profile are created before any CurrentProfile is set, because
    /// the CurrentProfile setter writes to the hosted profile's id.
    /// </summary>
    public ProfileSettingsViewModel(IPlatform platform) : base(platform, NAVIGATION_NAME)
    {
        profileDevicesViewModels = new();
        detectedDevicesViewModels = new();
        deviceCounts = new();
        _hostedControlProfile = new();
        // The command reads ImportCommand when it runs, not when it is created, so it copies the
        // current text.
        copyToClipboardCommand = ReactiveCommand.Create(() => _platform.SetClipboard(ImportCommand));
        SaveOnlineCommand = ReactiveCommand.Create(saveOnlineCommand);
        // The label order matches the index mapping in Visibility and UploadProfileCommand: 0
        // Owner, 1 LinkOnly, 2 Public.
        VisibilityOptions = ["Private", "Unlisted", "Public"];
        StarCitizenOptions = [.. AlvoTro.Config.Config.SCVersions];
        OnlineProfiles = new AlvoTro.Navigation.SimpleNavigationItem("Online");
    }
    
    public ObservableCollection<ProfileDevicesViewModel> ProfileDevicesViewModels
    {
        get => profileDevicesViewModels;
        set => this.RaiseAndSetIfChanged(ref profileDevicesViewModels, value);
    }
    
    public ObservableCollection<ProfileDetectedDeviceViewModel> DetectedDevicesViewModels
    {
        get => detectedDevicesViewModels;
        set => this.RaiseAndSetIfChanged(ref detectedDevicesViewModels, value);
    }

    public string ImportCommand
    {
        get => importCommand;
        set => this.RaiseAndSetIfChanged(ref importCommand, value);
    }
    
    public int SelectedVisibility
    {
        get => _selectedVisibility;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedVisibility,  value);
            // Visibility is derived from the index, so it is raised along with it.
            this.RaisePropertyChanged(nameof(Visibility));
        }
    }

    public List<string> VisibilityOptions { get; private set; }
    public List<string> StarCitizenOptions { get; private set; }
    
    
    /// <summary>
    /// Kept so the public command can be set again after it was cleared for a default profile.
    /// </summary>
    private ReactiveCommand<Unit, Task> copyToClipboardCommand { get; }
    public ReactiveCommand<Unit, Task>? CopyToClipboardCommand { get; private set; }
    public ReactiveCommand<Unit, Task> SaveOnlineCommand { get; private set; }

    /// <summary>
    /// Example: index 1 gives LinkOnly; any index outside 0 to 2 gives None.
    /// </summary>
    public HostedControlProfileVisibility Visibility => _selectedVisibility switch
    {
        0 => HostedControlProfileVisibility.Owner,
        1 => HostedControlProfileVisibility.LinkOnly,
        2 => HostedControlProfileVisibility.Public,
        _ => HostedControlProfileVisibility.None,
    };

    /// <summary>
    /// Moves a row to a new instance number within its type, swapping numbers with the row that
    /// holds it, then re-sorts the rows. Zero and numbers above the type's count are ignored, so
    /// Prev on row 1 and Next on the last row do nothing. Example: with two joysticks, Next on row
    /// 1 asks for 2; the loop finds the other joystick at 2, the moved row becomes 2 and the other
    /// takes the moved row's old detector instance.
    /// </summary>
    private void updateInstanceIds(ProfileDevicesViewModel updated, int newInstanceId)
    {
        if (newInstanceId == 0)
            return;

        var instance = updated.DeviceInstance;
        var type = instance.Type;

        var maxInstances = deviceCounts[type];
        
        if (newInstanceId > maxInstances)
            return;
        
        int.TryParse(updated.DeviceInstance.Instance, out var oldInstanceId);
        
        // First, find device that already is the requested instance id
        IDevice? alreadyInstance = null;
        ProfileDevicesViewModel? alreadyInstanceViewmodel = null;

        IDevice? updatedDevice = null;
        ProfileDevicesViewModel? updatedDeviceViewmodel = null;
        int oldId = 0;


        var changes = new Dictionary<IDevice, int>();
        
        foreach (var devViewmodel in profileDevicesViewModels)
        {
            // Each row is matched to its detector device by type and parsed instance number; an
            // unparsable instance number gives 0.
            DeviceType deviceType = stringTypeToDeviceType.ContainsKey(devViewmodel.DeviceInstance.Type) ? stringTypeToDeviceType[devViewmodel.DeviceInstance.Type] : DeviceType.Unknown;
            int instanceNumber = 0;
            int.TryParse(devViewmodel.DeviceInstance.Instance, out instanceNumber);
            IDevice device = DeviceDetector.GetDeviceInstance(deviceType, instanceNumber);
            
            // Rows of other types are skipped after their lookup, so they are neither changed nor
            // taken as the swap partner.
            if (devViewmodel.DeviceInstance.Type != updated.DeviceInstance.Type)
                continue;
            
            // The moving row records its device and its previous detector instance, and its text
            // number is set to the new one at once.
            if (devViewmodel.Equals(updated))
            {
                updatedDevice = device;
                updatedDeviceViewmodel = devViewmodel;
                oldId = device.Instance;
                changes[device] = newInstanceId;
                devViewmodel.DeviceInstance.Instance = newInstanceId.ToString();
                continue;
            }

            // Compares the detector's instance, not the row's text, to find the row already at the
            // requested number.
            if (device.Instance == newInstanceId)
            {
                alreadyInstance = device;
                alreadyInstanceViewmodel = devViewmodel;
            }
        }

        // The detector is updated only when both rows were found; a move with no partner changes
        // just the row's text number.
        if (updatedDevice != null && updatedDeviceViewmodel != null && alreadyInstance != null && alreadyInstanceViewmodel != null)
        {
            DeviceDetector.UpdateDeviceInstance(updatedDevice, newInstanceId);
            updatedDeviceViewmodel.DeviceInstance.Instance = newInstanceId.ToString();

            DeviceDetector.UpdateDeviceInstance(alreadyInstance, oldId, true);
            alreadyInstanceViewmodel.DeviceInstance.Instance = oldId.ToString();
        }
        
        // Keyboards sort before joysticks, then mice and gamepads.
        Dictionary<string, int> order = new Dictionary<string, int>();
        order["joystick"] =  1;
        order["keyboard"] =  0;
        order["mouse"] =  2;
        order["gamepad"] =  3;
        // The key joins the type rank and the instance text, so a keyboard at 1 gives "0 1" and a
        // joystick at 2 gives "1 2"; keys compare as strings.
        var orderedItems = ProfileDevicesViewModels.OrderBy(d => $"{order[d.DeviceInstance.Type]} {d.DeviceInstance.Instance}");

        // Appends the sorted rows after the unsorted ones; OrderBy buffers its source when
        // enumeration starts, so the additions do not disturb this loop.
        foreach (var item in orderedItems)
        {
            ProfileDevicesViewModels.Add(item);
        }
        
        // Removes the original rows from the front. Count() re-enumerates the changing collection
        // on each pass: with n rows it starts at 2n and drops by one per removal, so the loop
        // stops after exactly n removals and leaves only the sorted rows.
        for (int i = 0; i < orderedItems.Count(); i++)
        {
            ProfileDevicesViewModels.RemoveAt(0);
        }
    }
    
    /// <summary>
    /// Rebuilds rows and counts from the profile's device instances, then refreshes the detected
    /// device list; with a null profile the detected list is left as it was.
    /// </summary>
    public void InitFromProfile(Profile profile)
    {
        ProfileDevicesViewModels.Clear();
        deviceCounts.Clear();
        // No profile leaves the device rows empty.
        if (profile == null)
            return;
        
        // Goes into the hosted profile object through the property, overwriting the name of any
        // online record loaded earlier.
        ProfileName = profile.ProfileName;
        
        var deviceInstances = profile.GetDeviceInstances();
        foreach (var instance in deviceInstances)
        {
            addProfileDeviceViewModel(instance);
        }
        
        updateDetectedDeviceList();
    }

    /// <summary>
    /// Copies the edited name back to the local profile only when it differs.
    /// </summary>
    public void CommitNameToProfile()
    {
        if (CurrentProfile != null)
            if (CurrentProfile.ProfileName != ProfileName)
                CurrentProfile.ProfileName = ProfileName;
    }

    private void updateDetectedDeviceList()
    {
        // Empties the list one item at a time from the front.
        while (DetectedDevicesViewModels.Count > 0)
            DetectedDevicesViewModels.RemoveAt(0);
        
        var instances = DeviceDetector.GetDetectedDeviceInstances();
        foreach (var instance in instances)
        {
            var detectedDevice = new ProfileDetectedDeviceViewModel(instance, _platform);
            // Adding a detected device goes through addProfileDeviceViewModel, which skips an
            // equal device already listed, and disables the entry in this list.
            detectedDevice.AddToProfile = ReactiveCommand.Create(() =>
            {
                _ = new ProfileDevicesViewModel(detectedDevice.DeviceInstance, _platform);
                addProfileDeviceViewModel(detectedDevice.DeviceInstance);
                detectedDevice.Enabled = false;
            });
            DetectedDevicesViewModels.Add(detectedDevice);
        }
    }

    /// <summary>
    /// Fills the hosted profile from the view model, reads the file at WritePath into its XML and
    /// uploads it on a thread pool thread. The returned id is stored in the hosted profile and in
    /// the local profile, which is then saved so the id is kept.
    /// </summary>
    public Task UploadProfileCommand()
    {
        _hostedControlProfile.ProfileName = ProfileName;
        _hostedControlProfile.Description = ProfileDescription;
        _hostedControlProfile.Revision = ProfileRevision;
        _hostedControlProfile.SCVersion = StarCitizenVersion;

        // An index outside 0 to 2 leaves the previous visibility in place.
        switch (_selectedVisibility)
        {
            case 0:
                _hostedControlProfile.Visibility = HostedControlProfileVisibility.Owner;
                break;
            case 1:
                _hostedControlProfile.Visibility = HostedControlProfileVisibility.LinkOnly;
                break;
            case 2:
                _hostedControlProfile.Visibility = HostedControlProfileVisibility.Public;
                break;
        }
        
        // Errors are reported to the user inside the task: validation failures as a plain message,
        // any other exception as an error.
        return Task.Run(async () =>
        {
            try
            {
                _hostedControlProfile.XML = _platform.FileReadAllText(CurrentProfile.WritePath);
                var header = await _platform.RepositoryService.UploadControlProfileAsync(_hostedControlProfile);
                // A refused or failed upload comes back without an id.
                if (header.HostedControlProfileId == 0)
                {
                    NotifyUser.Error("Cannot upload profile", header.Description);
                    return;
                }
                _hostedControlProfile.HostedControlProfileId = header.HostedControlProfileId;
                CurrentProfile.QUAREBEXId = header.HostedControlProfileId;
                MainViewModel.Instance.SaveCurrentProfile();
                
                NotifyUser.Show("Profile was uploaded");
            }
            catch (HostedControlProfileValidationException exc)
            {
                NotifyUser.Show("Cannot upload profile: " + exc.Message);
            }
            catch (Exception exc)
            {
                NotifyUser.Error("Cannot upload profile", exc);
            }
        });
    }

    /// <summary>
    /// A Private profile is switched to Unlisted before the upload; a link that comes back null
    /// shows no message.
    /// </summary>
    public async void ShareProfileCommand()
    {
        if (SelectedVisibility == 0)
        {
            SelectedVisibility = 1;
        }
        
        try
        {
            // The link is requested once the upload has given the profile its online id.
            await UploadProfileCommand();
            var link = await _platform.RepositoryService.GetControlProfileLinkAsync(_hostedControlProfile);
            
            if (link != null)
            {
                NotifyUser.Success("Successfully shared profile", "Open " + link, () =>
                {
                    UIHelper.OpenBrowser(link);
                });
            }
        
        }
        catch (Exception e)
        {
            NotifyUser.Error("Failed to share profile", e);
        }
    }

    /// <summary>
    /// Loads server details only for a profile with a positive QUAREBEXId. The details replace the
    /// hosted profile object, so the name, description and revision properties now read server
    /// values and are raised by name; a null result leaves the local values as they were.
    /// </summary>
    private async Task initHostedControlProfile()
    {
        if (CurrentProfile != null)
        {
            if (CurrentProfile.QUAREBEXId > 0)
            {
                var details = await _platform.RepositoryService.GetHostedControlProfileDetailsAsync(CurrentProfile.QUAREBEXId);
                if (details != null)
                {
                    _hostedControlProfile = details;

                    // An unrecognised visibility leaves the selected index unchanged.
                    switch (_hostedControlProfile.Visibility)
                    {
                        case HostedControlProfileVisibility.Owner:
                            SelectedVisibility = 0;
                            break;
                        case HostedControlProfileVisibility.LinkOnly:
                            SelectedVisibility = 1;
                            break;
                        case HostedControlProfileVisibility.Public:
                            SelectedVisibility = 2;
                            break;
                    }
                    
                    this.RaisePropertyChanged("ProfileName");
                    this.RaisePropertyChanged("ProfileDescription");
                    this.RaisePropertyChanged("ProfileRevision");
                    this.RaisePropertyChanged("IsOnlineDeletable");
                    StarCitizenVersion = details.SCVersion;
                    ProfileLink = await _platform.RepositoryService.GetControlProfileLinkAsync(details);
                }
            }
        }
    }

    public AlvoTro.Navigation.SimpleNavigationItem OnlineProfiles { get; set; }
    /// <summary>
    /// Pops the Online item when it is on top before deciding, so switching between pages does not
    /// push it twice in a row; it is pushed only for the Info page.
    /// </summary>
    private void updateNavigation()
    {
        if (_platform.Navigator.Peek() == OnlineProfiles)
        {
            _platform.Navigator.Pop();
        }
        
        if (CurrentPage == ProfileSettingsPage.Info)
        {
            _platform.Navigator.Push(OnlineProfiles);
        }
    }

    /// <summary>
    /// Adds a row for a device instance unless an equal one is listed, wires its Next, Prev and
    /// Remove commands, and numbers it last in its type: with one joystick listed, a new joystick
    /// gets instance 2 and count 2.
    /// </summary>
    private void addProfileDeviceViewModel(DeviceInstance instance)
    {
        if (containsDeviceInstance(instance))
        {
            return;
        }

        var viewModel = new ProfileDevicesViewModel(instance, _platform);
        
        // Next and Prev act only when the row's instance text parses; the bounds are enforced in
        // updateInstanceIds, then the buttons of that type are refreshed.
        viewModel.NextInstanceId = ReactiveCommand.Create(() =>
        {
            var testparse = int.TryParse(viewModel.DeviceInstance.Instance, out var curInstance);
            if (testparse)
            {
                updateInstanceIds(viewModel, curInstance + 1);
                updateVisibility(viewModel.DeviceInstance.Type);
            }
        });
        
        viewModel.PrevInstanceId = ReactiveCommand.Create(() =>
        {
            var testparse = int.TryParse(viewModel.DeviceInstance.Instance, out var curInstance);
            if (testparse)
            {
                updateInstanceIds(viewModel, curInstance - 1);
                updateVisibility(viewModel.DeviceInstance.Type);
            }
        });
        
        viewModel.RemoveDevice = ReactiveCommand.Create(() =>
        {
            removeProfileDeviceViewModel(viewModel);
            updateVisibility(viewModel.DeviceInstance.Type);
            // The detected list is rebuilt after a removal so that device can be added again.
            updateDetectedDeviceList();
        });
        
        increaseDeviceCount(instance.Type);
        
        var instanceNumber = deviceCounts[viewModel.DeviceInstance.Type];
        // Overwrites the instance stored in the profile with the row's position in its type.
        viewModel.DeviceInstance.Instance = instanceNumber.ToString();

        ProfileDevicesViewModels.Add(viewModel);
        
        // Every row gets the new count of its own type; each row's type has a count because every
        // row is added here.
        foreach (var dev in ProfileDevicesViewModels)
        {
            dev.DeviceTypeCount = deviceCounts[dev.DeviceInstance.Type];
        }
        
        updateVisibility(viewModel.DeviceInstance.Type);
    }

    /// <summary>
    /// Shifts each higher-numbered row of the same type down by one, then removes the row: removing
    /// joystick 2 of 3 moves joystick 3 to 2. The count is lowered only after the shifts.
    /// Int32.Parse throws if an instance text is not a number.
    /// </summary>
    private void removeProfileDeviceViewModel(ProfileDevicesViewModel viewModel)
    {
        var type = viewModel.DeviceInstance.Type;
        var num = Int32.Parse(viewModel.DeviceInstance.Instance);
        List<ProfileDevicesViewModel> toUpdate = new List<ProfileDevicesViewModel>();
        foreach (var profiledev in profileDevicesViewModels)
        {
            if (profiledev.DeviceInstance.Type == type)
            {
                if (Int32.Parse(profiledev.DeviceInstance.Instance) > num)
                {
                    toUpdate.Add(profiledev);
                }
            }
        }

        foreach (var prof in toUpdate)
        {
            var testparse = int.TryParse(prof.DeviceInstance.Instance, out var curInstance);
            if (testparse)
            {
                updateInstanceIds(prof, curInstance - 1);
                updateVisibility(prof.DeviceInstance.Type);
            }
        }
        
        deviceCounts[type]--;
        ProfileDevicesViewModels.Remove(viewModel);
    }

    private void CanExecuteSaveOnlineCommand()
    {
        // With public visibility and a blank hosted description, the save command is disposed.
        if (Visibility == HostedControlProfileVisibility.Public)
        {
            if (string.IsNullOrWhiteSpace(_hostedControlProfile.Description))
            {
                SaveOnlineCommand.Dispose();
            }
        }
    }
    
    /// <summary>
    /// Builds an upload from this view model, sends it, and on the first upload of a record adopts
    /// the built object as the hosted profile and stores the new id in the local profile, saving it
    /// and refreshing IsOnlineDeletable. An existing record keeps its id and the current hosted
    /// object.
    /// </summary>
    private async Task saveOnlineCommand()
    {
        try
        {
            var controlProfile = HostedControlProfileConstructor.Construct(_platform, this);

            var header = await _platform.RepositoryService.UploadControlProfileAsync(controlProfile);
            // A refused or failed upload comes back without an id.
            if (header.HostedControlProfileId == 0)
            {
                NotifyUser.Error("Cannot upload profile", header.Description);
                return;
            }
        
            // Created new online
            if (controlProfile.HostedControlProfileId == 0)
            {
                controlProfile.HostedControlProfileId = header.HostedControlProfileId;
                _hostedControlProfile = controlProfile;

                if (CurrentProfile != null)
                {
                    CurrentProfile.QUAREBEXId = header.HostedControlProfileId;
                    this.RaisePropertyChanged("IsOnlineDeletable");
                    MainViewModel.Instance.SaveCurrentProfile();
                }
            }
        
            // The link is fetched into ProfileLink for every visibility; LinkOnly with a non-empty
            // link shows the share message with an open action, LinkOnly without one shows
            // nothing, and other visibilities report a plain save.
            var link = ProfileLink = await _platform.RepositoryService.GetControlProfileLinkAsync(controlProfile);
            if (Visibility == HostedControlProfileVisibility.LinkOnly)
            {
                if (!string.IsNullOrEmpty(link))
                {
                    NotifyUser.Success("Successfully shared profile", "Open " + link, () =>
                    {
                        UIHelper.OpenBrowser(link);
                    });
                    return;
                }
            }
            else
            {
                NotifyUser.Success("Successfully saved profile");
            }
            
        }
        catch (HostedControlProfileConstructorException e)
        {
            NotifyUser.Show("Cannot generate online control profile: " + e.Message);
        }
        catch (HostedControlProfileValidationException e)
        {
            NotifyUser.Show("Cannot validate online control profile: " + e.Message);
        }
        catch (Exception e)
        {
            NotifyUser.Error("Cannot upload profile", e);
        }
    }

    /// <summary>
    /// Does nothing without a main view model, and reports a profile with QUAREBEXId 0 as having no
    /// online record. After the user confirms, a successful delete clears both ids and the link and
    /// saves the local profile.
    /// </summary>
    public async Task DeleteOnlineProfile()
    {
        if (MainViewModel.Instance == null)
            return;

        if (_currentProfile.QUAREBEXId == 0)
        {
            NotifyUser.Error("This profile does not have a known online record", "");
            return;
        }

        var result = await MainViewModel.Instance.Confirm($"Remove online {ProfileName}?\n\nProfile will remain locally", "Confirm");
        if (result)
        {
            var resp = await _platform.RepositoryService.DeleteHostedControlProfile(_currentProfile.QUAREBEXId);
            if (resp.IsSuccess)
            {
                _currentProfile.QUAREBEXId = 0;
                _hostedControlProfile.HostedControlProfileId = 0;
                ProfileLink = null!;
                this.RaisePropertyChanged("IsOnlineDeletable");
                MainViewModel.Instance.SaveCurrentProfile();
            }
            else
            {
                // A 404 from the server means the record is already gone: the same local state is
                // cleared, without saving the profile and without an error message.
                if (resp.Error is HttpRequestException)
                {
                    if ((resp.Error as HttpRequestException).StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        _currentProfile.QUAREBEXId = 0;
                        _hostedControlProfile.HostedControlProfileId = 0;
                        ProfileLink = null!;
                        this.RaisePropertyChanged("IsOnlineDeletable");
                        return;
                    }
                }
                NotifyUser.Error("Unable to remove profile", "");
            }
        }
    }
    
    /// <summary>
    /// Duplicates are decided by DeviceInstance.Equals.
    /// </summary>
    private bool containsDeviceInstance(DeviceInstance deviceInstance)
    {
        foreach (var devicesViewModel in profileDevicesViewModels)
        {
            if (devicesViewModel.DeviceInstance.Equals(deviceInstance))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first device of a type starts its count at 1.
    /// </summary>
    private void increaseDeviceCount(string type)
    {
        if (deviceCounts.ContainsKey(type))
        {
            deviceCounts[type]++;
        }
        else
        {
            deviceCounts[type] = 1;
        }
    }

    /// <summary>
    /// Sets button state by position among the type's rows in collection order: the first row
    /// cannot decrease and the row at position count cannot increase. With three joysticks, row 1
    /// has only Next, row 2 both and row 3 only Prev; a single row gets neither.
    /// </summary>
    private void updateVisibility(string type)
    {
        var maxInstances = deviceCounts[type];
        int c = 0;
        foreach (var dev in profileDevicesViewModels)
        {
            if (dev.DeviceInstance.Type != type)
            {
                continue;
            }

            c++;
            dev.CanDecreaseInstanceNumber = !(c==1);
            dev.CanIncreaseInstanceNumber = !(c==maxInstances);
        }
    }

    public override void Activated()
    {
    }

    public override void Leave()
    {
    }
}
