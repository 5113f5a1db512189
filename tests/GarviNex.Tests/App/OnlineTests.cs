/*
 * Drives the app's online jobs end to end against the server run by the OnlineServer fixture:
 * listing and loading device packs, browsing, searching, downloading and loading online profiles,
 * and publishing, editing, sharing and deleting profiles, plus the checks made before an upload.
 * Each test runs on the Avalonia headless UI thread, so asynchronous work is awaited by polling
 * with TestApp.WaitFor, and notifications raised through NotifyUser are collected in _notes for
 * assertions. The constructor restarts the server, starts the app and points it at a fresh
 * temporary game folder. Dispose returns the shared app to its default profile and first tab and
 * deletes that folder.
 */
using System.Reactive.Linq;
using AlvoTro;
using AlvoTro.Api.Models;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using GarviNex.Platform;
using GarviNex.ViewModels;
using Xunit;

namespace GarviNex.Tests.App;

/// <summary>
/// The online jobs of the app against the server stand-in, through the app's repository service and
/// view models; the game folder is a temporary one.
/// </summary>
public class OnlineTests : IClassFixture<OnlineServer>, IDisposable
{
    /// <summary>
    /// Template of a minimal layout with one keyboard rebind. {0} receives either nothing or a
    /// quarebexId attribute, so string.Format yields either a layout not yet online or one tied to
    /// an online id. The literal holds no other braces, which string.Format would otherwise read as
    /// placeholders.
    /// </summary>
    const string Layout = """
        <ActionMaps version="1" optionsVersion="2" rebindVersion="2" profileName="Test Layout"{0}>
          <CustomisationUIHeader label="Test Layout" description="made by a test" image="">
            <devices><keyboard instance="1"/></devices>
          </CustomisationUIHeader>
          <actionmap name="spaceship_movement"><action name="v_strafe_up"><rebind input="kb1_space"/></action></actionmap>
        </ActionMaps>
        """;

    /// <summary>
    /// The fixture is shared by every test of the class, so a test that stops the server leaves it
    /// stopped for the next one unless the constructor starts it again.
    /// </summary>
    private readonly OnlineServer _server;
    /// <summary>
    /// Each test instance gets its own temporary game folder. The constructor sets it as
    /// StarCitizenFolder, and Dispose deletes it recursively.
    /// </summary>
    private readonly string _game = Directory.CreateTempSubdirectory("garvinex-game-").FullName;
    private static AvaloniaPlatform platform => AvaloniaPlatform.Instance;
    private static IRepositoryService service => platform.RepositoryService;
    /// <summary>
    /// Null-forgiving, because the constructor runs TestApp.Start before any test body reads it.
    /// </summary>
    private static MainViewModel main => MainViewModel.Instance!;
    /// <summary>
    /// Every notification raised while this instance is subscribed, in order. Tests search it by
    /// message or link text.
    /// </summary>
    private readonly List<NotifyUserEventArgs> _notes = new();

    public OnlineTests(OnlineServer server)
    {
        _server = server;
        _server.Start(); // again, after a test that stopped it failed
        // The settings are written after the app is started. The game folder becomes this
        // instance's temporary one, and the username is the author that Published also sends.
        TestApp.Start();
        platform.Config.Settings.StarCitizenFolder = _game;
        platform.Config.Settings.Username = "TestAuthor";
        // Subscribed per instance and removed in Dispose, so handlers of finished tests stop
        // adding to their lists.
        NotifyUser.Instance.OnNotification += note;
    }

    private void note(object sender, NotifyUserEventArgs args) => _notes.Add(args);

    public void Dispose()
    {
        NotifyUser.Instance.OnNotification -= note;
        platform.Config.Settings.Username = "";
        // Back to the default profile and the first tab, as after start.
        if (main.CurrentProfile?.IsDefaultProfile == false)
        {
            // Assigns the version to itself to make the app switch back to the default profile,
            // which the wait that follows expects to happen.
            platform.Config.Settings.StarCitizenVersion = platform.Config.Settings.StarCitizenVersion;
            TestApp.WaitFor(() => main.CurrentProfile?.IsDefaultProfile == true);
        }
        main.BindingWorkspace.ProfilePanel.TabIndex = 0;
        MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(BindingWorkspaceViewModel)));
        // Deleted last, after the app has moved off any profile loaded from this folder.
        Directory.Delete(_game, true);
    }

    /// <summary>
    /// Writes the layout into the LIVE subfolder of the game folder, creating that subfolder when
    /// it is missing, and returns the file's full path. With onlineId 0 the root element gets no
    /// quarebexId attribute. An id of 7 adds quarebexId="7" after profileName, so loading the file
    /// links it to that online record.
    /// </summary>
    private string WriteLayout(string name, int onlineId = 0)
    {
        var path = Path.Join(Directory.CreateDirectory(Path.Join(_game, "LIVE")).FullName, name);
        File.WriteAllText(path, string.Format(Layout, onlineId == 0 ? "" : $" quarebexId=\"{onlineId}\""));
        return path;
    }

    /// <summary>
    /// Polls through TestApp.WaitFor until the task is done instead of blocking on it. GetResult
    /// then returns the value, or rethrows the task's exception unwrapped rather than as an
    /// AggregateException, which the Assert.Throws calls in the last test depend on.
    /// </summary>
    private static T Await<T>(Task<T> task)
    {
        TestApp.WaitFor(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>A profile of this client on the server, uploaded through the app's service.</summary>
    private static int Published(string name) =>
        Await(service.UploadControlProfileAsync(new HostedControlProfile
        {
            ProfileName = name, Description = "uploaded by a test", SCVersion = "4.5.0", Visibility = HostedControlProfileVisibility.LinkOnly,
            XML = string.Format(Layout, ""), Author = new ProfileAuthor { Name = "TestAuthor" }
        })).HostedControlProfileId;

    /// <summary>
    /// Deleting the user's devices folder first leaves no local pack, so the later local-list check
    /// shows that loading the device downloaded it. The server lists two packs. Two overlapping
    /// refreshes must each add both (four additions) yet leave only two entries.
    /// </summary>
    [AvaloniaFact]
    public void Devices_TheServersPacksAreListedAndLoadThisDeviceShowsOne()
    {
        // No pack downloaded yet: no local pack.
        if (Directory.Exists(Path.Join(platform.Config.UserFolder, "devices"))) Directory.Delete(Path.Join(platform.Config.UserFolder, "devices"), true);
        Assert.Empty(Await(service.GetLocalDeviceConfigurationListAsync()));
        MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(DevicePanelViewModel)));
        var list = main.DevicePanelViewModel.DeviceListViewModel;
        TestApp.WaitFor(() => list.Devices.Count == 2);
        int added = 0;
        // Counts items added over both refreshes. Two refreshes of two packs each give 4, while
        // the collection must still end with 2, so each refresh replaces the list instead of
        // appending to it.
        list.Devices.CollectionChanged += (_, change) => added += change.NewItems?.Count ?? 0;
        list.Refresh(); // shown twice in a row: the two refreshes overlap
        list.Refresh();
        TestApp.WaitFor(() => added == 4);
        Assert.Equal(2, list.Devices.Count);
        var stick = list.Devices.Single(d => d.ConfigurationName == "Example Flight Stick");
        Assert.NotNull(stick.DeviceImage);

        // Execute returns an observable, and subscribing is what runs the command.
        stick.LoadDeviceCommand.Execute(stick).Subscribe();

        TestApp.WaitFor(() => main.BindingWorkspace.DeviceOverview.Name == "Example Flight Stick");
        Assert.True(File.Exists(Path.Join(platform.Config.UserFolder, "devices", "example-stick", "example-stick.png")));
        Assert.Equal(3, main.BindingWorkspace.DeviceOverview.DeviceOverviewHotspotViewModels.Count);
        Assert.Contains(Await(service.GetLocalDeviceConfigurationListAsync()), d => d.ConfigurationName == "Example Flight Stick");
    }

    /// <summary>
    /// Walks the Online tab as a user would: default listing, the version box, the Search button,
    /// the Enter key, a duplicate search, a failed and a retried refresh, then download and load.
    /// It also checks that no list change ever ran off the UI thread.
    /// </summary>
    [AvaloniaFact]
    public void BrowseOnline_ListsSearchesTriesAgainDownloadsAndLoads()
    {
        var window = TestApp.Start();
        var panel = main.BindingWorkspace.ProfilePanel;
        var page = panel.ControlProfileListPage;
        // Tab 1 holds the online list. ShowOnlineProfiles starts the first fetch.
        panel.TabIndex = 1;
        page.ShowOnlineProfiles();
        List<string> names() => page.OnlineControlProfileListItemViewModels.Select(p => p.ProfileName).ToList();
        var offUiThread = false;
        // Records whether any change to the online list ran off the UI thread. It is checked only
        // after all the searches, so one stray change anywhere fails the test.
        page.OnlineControlProfileListItemViewModels.CollectionChanged += (_, _) => offUiThread |= !Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
        TestApp.WaitFor(() => names().Contains("Flight Basics"));
        Assert.DoesNotContain("Mining Layout", names()); // 4.4.0; the box starts at the Settings version, 4.5.0
        Assert.DoesNotContain("Shared Tweaks", names()); // link only
        Assert.All(page.OnlineControlProfileListItemViewModels, p => Assert.True(p.ControlProfile.CreatedDate > DateTime.MinValue && p.ControlProfile.UpdateDate > DateTime.MinValue));

        // The version box and Search, as a user does.
        var versions = window.GetVisualDescendants().OfType<ComboBox>().Single(box => box.Items.Contains("All"));
        // Found by its caption, so the test presses the same button a user would. Single fails if
        // two such buttons are shown.
        var search = window.GetVisualDescendants().OfType<Button>().Single(button => button.Content as string == "Search");
        versions.SelectedItem = "4.4.0";
        search.Command!.Execute(null);
        TestApp.WaitFor(() => names().SequenceEqual(["Mining Layout"]));
        versions.SelectedItem = "All";
        search.Command!.Execute(null);
        TestApp.WaitFor(() => names().Contains("Flight Basics") && names().Contains("Mining Layout"));
        page.Search = "Flight #2"; // no profile has this name
        search.Command!.Execute(null);
        // Waits for the loading text to go away before reading the empty-result message.
        TestApp.WaitFor(() => page.OnlineProfilesMessage != "Loading profiles...");
        Assert.Equal("There no online profiles", page.OnlineProfilesMessage);
        page.Search = "";

        // Search box and Enter, as a user does.
        var box = window.GetVisualDescendants().OfType<TextBox>().Single(t => t.Watermark == "Search profile or author");
        box.Focus();
        // Text is typed, then Enter is pressed and released, so the search starts from key
        // handling and not from a direct command call.
        window.KeyTextInput("mining");
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        window.KeyReleaseQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        TestApp.WaitFor(() => names().SequenceEqual(["Mining Layout"]));
        // Two searches in quick succession list the result once.
        page.SearchCommand();
        // Two searches are started back to back. After two seconds for both to finish, the single
        // match must be listed once, not once per search.
        page.SearchCommand();
        var settled = DateTime.Now.AddSeconds(2);
        TestApp.WaitFor(() => DateTime.Now > settled);
        Assert.Equal(["Mining Layout"], names());
        Assert.False(offUiThread);

        // With the server stopped the refresh ends in an error message. After a restart, the same
        // refresh clears the message and lists the match again under the still-active "mining"
        // search.
        _server.Stop();
        page.RefreshOnlineProfilesCommand.Execute().Subscribe();
        TestApp.WaitFor(() => page.OnlineProfilesMessage == "Unable to retrieve online profiles");
        _server.Start();
        page.RefreshOnlineProfilesCommand.Execute().Subscribe();
        TestApp.WaitFor(() => names().SequenceEqual(["Mining Layout"]) && page.OnlineProfilesMessage == "");

        var item = page.OnlineControlProfileListItemViewModels[0];
        // The file lands in the game folder under GarviNex/downloads/<online id>, named "<profile>
        // by <author>.xml".
        item.DownloadCommand.Execute(item.DownloadId!.Value).Subscribe();
        TestApp.WaitFor(() => item.IsDownloaded);
        Assert.True(File.Exists(Path.Join(_game, "GarviNex", "downloads", item.ControlProfile.HostedControlProfileId.ToString(), "Mining Layout by RedPilot.xml")));

        item.LoadCommand.Execute().Subscribe();
        TestApp.WaitFor(() => main.CurrentProfile?.ProfileName == "Mining Layout");
        // Clears the search so later tests that use the same page start unfiltered.
        page.Search = "";
    }

    /// <summary>Publish of the Profiles tab on a layout in the game folder; gives its online id.</summary>
    private int PublishLocal(string name)
    {
        var page = main.BindingWorkspace.ProfilePanel.ControlProfileListPage;
        var file = WriteLayout(name);
        // The app picks up a new file in the game folder on its own. Uploading waits until the
        // Profiles list shows it.
        TestApp.WaitFor(() => page.ControlProfileListItemViewModels.Any(p => p.ControlProfile.FileName == file));
        var item = page.ControlProfileListItemViewModels.Single(p => p.ControlProfile.FileName == file);

        item.UploadProfileCommand!.Execute().Subscribe();

        // The upload finishes with a notification mentioning "publish". The online id is then read
        // back from the file itself, which must now carry it.
        TestApp.WaitFor(() => _notes.Any(n => n.Message.Contains("publish")));
        using var stream = File.OpenRead(file);
        return Profile.Load(stream)!.QUAREBEXId;
    }

    /// <summary>
    /// The online record takes the layout's profileName (Test Layout), not the file name. Its link
    /// sits under the server's profile/ path.
    /// </summary>
    [AvaloniaFact]
    public void Publish_UploadsALocalProfileAndOffersItsLink()
    {
        var id = PublishLocal("publish me.xml");

        var online = Await(service.GetHostedControlProfileDetailsAsync(id))!;
        Assert.Equal("Test Layout", online.ProfileName);
        Assert.Contains("v_strafe_up", online.XML);
        Assert.Contains(_notes, n => n.Message == "Profile was published" && n.LinkText?.StartsWith("Open " + OnlineServer.Url + "profile/") == true);
    }

    /// <summary>
    /// A layout tied to a profile uploaded by Published loads its online details into the Info page
    /// (tab 2). Saving online then updates the server record. Deleting needs confirmation and
    /// clears the link. Saving again creates a new record.
    /// </summary>
    [AvaloniaFact]
    public void Info_LoadsSavesOnlineShowsTheLinkAndDeletesAfterConfirmation()
    {
        var id = Published("Info Layout");
        var settings = main.BindingWorkspace.ProfilePanel.ProfileSettings;
        main.BindingWorkspace.LoadProfileXml(WriteLayout("info.xml", id));
        main.BindingWorkspace.ProfilePanel.TabIndex = 2;

        settings.ShowInfoPage();
        TestApp.WaitFor(() => settings.ProfileName == "Info Layout" && settings.ProfileLink != null);
        Assert.Equal("uploaded by a test", settings.ProfileDescription);
        Assert.Equal(1, settings.SelectedVisibility); // unlisted
        Assert.Equal("4.5.0", settings.StarCitizenVersion);
        Assert.StartsWith(OnlineServer.Url + "profile/", settings.ProfileLink);

        settings.ProfileDescription = "changed by a test";
        settings.SaveOnlineCommand.Execute().Subscribe();
        // Polls the server itself, because saving online completes asynchronously.
        TestApp.WaitFor(() => Await(service.GetHostedControlProfileDetailsAsync(id))?.Description == "changed by a test");

        // The returned task finishes only after the confirm dialog opened by this call is
        // confirmed.
        var deleted = settings.DeleteOnlineProfile();
        TestApp.WaitFor(() => main.ConfirmDialog.IsVisible);
        main.ConfirmDialog.ConfirmCommand!.Execute().Subscribe();
        TestApp.WaitFor(() => deleted.IsCompleted);
        Assert.Null(Await(service.GetHostedControlProfileDetailsAsync(id)));
        Assert.False(settings.IsOnlineDeletable);
        Assert.Null(settings.ProfileLink);

        // Saved online again, it is a new online profile with a link of its own.
        settings.SaveOnlineCommand.Execute().Subscribe();
        // The old record is gone, so saving creates a new one whose id is above the deleted one,
        // and the current profile takes that id.
        TestApp.WaitFor(() => main.CurrentProfile.QUAREBEXId > id);
        var saved = Await(service.GetHostedControlProfileDetailsAsync(main.CurrentProfile.QUAREBEXId))!;
        TestApp.WaitFor(() => settings.ProfileLink == Await(service.GetControlProfileLinkAsync(saved)));
    }

    /// <summary>
    /// Sharing after another profile was shown on the Info page must create a new record and leave
    /// the earlier profile's record as it was. With the server down, a second share reports the
    /// refusal and the profile keeps its id.
    /// </summary>
    [AvaloniaFact]
    public void Share_UploadsAProfileNotYetOnlineOffersItsLinkAndReportsARefusedUpload()
    {
        // Shown before on the Info page: another profile online, whose record stays as it is.
        var settings = main.BindingWorkspace.ProfilePanel.ProfileSettings;
        var seed = Published("Share Seed");
        main.BindingWorkspace.LoadProfileXml(WriteLayout("seed.xml", seed));
        settings.ShowInfoPage();
        TestApp.WaitFor(() => settings.ProfileName == "Share Seed");
        main.BindingWorkspace.LoadProfileXml(WriteLayout("share.xml"));
        (settings.ProfileDescription, settings.StarCitizenVersion) = ("shared by a test", "4.5.0");

        settings.ShareProfileCommand();
        TestApp.WaitFor(() => _notes.Any(n => n.Message == "Successfully shared profile"));
        var shared = Await(service.GetHostedControlProfileDetailsAsync(main.CurrentProfile.QUAREBEXId))!;
        Assert.Equal("shared by a test", shared.Description);
        Assert.Contains(_notes, n => n.LinkText == "Open " + Await(service.GetControlProfileLinkAsync(shared)));
        var before = Await(service.GetHostedControlProfileDetailsAsync(seed))!;
        Assert.Equal(("Share Seed", "uploaded by a test"), (before.ProfileName, before.Description));

        _server.Stop();
        // The profile already has an online id from the first share, yet with the server down this
        // attempt must still end in "Cannot upload profile". Only the earlier share produced
        // "Profile was uploaded".
        settings.ShareProfileCommand();
        TestApp.WaitFor(() => _notes.Any(n => n.Message == "Cannot upload profile"));
        _server.Start();
        Assert.Single(_notes, n => n.Message == "Profile was uploaded");
        Assert.Equal(shared.HostedControlProfileId, main.CurrentProfile.QUAREBEXId);
    }

    [AvaloniaFact]
    public void AuthorName_FromTheSettingsIsWhatUploadsCarry()
    {
        // Replaces the constructor's TestAuthor. Both the uploaded record and the server's author
        // for this client must then carry the new name.
        main.MainSettingsViewModel.SaveUsername("Renamed Pilot");
        var id = PublishLocal("author.xml");

        Assert.Equal("Renamed Pilot", Await(service.GetHostedControlProfileDetailsAsync(id))!.Author.Name);
        Assert.Equal("Renamed Pilot", Await(service.GetProfileAuthor())!.Name);
    }

    [AvaloniaFact]
    public void AnInvalidProfileIsRefusedBeforeUpload()
    {
        // The app's own checks throw; a refusal by the server would come back as a response without an id.
        Assert.Throws<HostedControlProfileValidationException>(() => Await(service.UploadControlProfileAsync(new HostedControlProfile
        {
            ProfileName = "", SCVersion = "4.5.0", XML = "<ActionMaps/>", Author = new ProfileAuthor { Name = "TestAuthor" }
        })));
        // The second case has a name but no description and Public visibility.
        Assert.Throws<HostedControlProfileValidationException>(() => Await(service.UploadControlProfileAsync(new HostedControlProfile
        {
            ProfileName = "No description", Visibility = HostedControlProfileVisibility.Public, SCVersion = "4.5.0", XML = "<ActionMaps/>",
            Author = new ProfileAuthor { Name = "TestAuthor" }
        })));
    }
}
