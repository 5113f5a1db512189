using System.Reactive.Linq;
using System.Reflection;
using System.Xml.Linq;
using AlvoTro;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.SCXML;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using GarviNex.Platform;
using GarviNex.ViewModels;
using GarviNex.Views;
using Xunit;

namespace GarviNex.Tests.App;

/// <summary>
/// The jobs of the device overview, Properties, Profiles, Settings, Debug and About screens, the
/// notifications and Quit, each from its button (or the command behind it) to its result.
/// </summary>
public class ScreensTests
{
    static MainViewModel Main => MainViewModel.Instance!;
    /// <summary>
    /// This is the live settings object of the platform config; SetGameFolder writes straight into
    /// its private field.
    /// </summary>
    static ConfigSetting Settings => AvaloniaPlatform.Instance.Config.Settings;

    /// <summary>A game install with an empty Mappings folder; returns the install folder.</summary>
    public static string GameFolder()
    {
        // A new GUID folder for each call keeps one test's layouts out of another test's listing
        // under the shared TestApp.Home.
        string game = Path.Join(TestApp.Home, "games", Guid.NewGuid().ToString("N"));
        // Creating the Mappings folder also creates every folder above it, including the install
        // folder that is returned.
        Directory.CreateDirectory(Mappings(game));
        return game;
    }

    /// <summary>
    /// When the picker returns the install folder, the folder setting stores this Mappings path, as
    /// SettingsAreWrittenToConfigXmlAndReadBack checks.
    /// </summary>
    public static string Mappings(string game) => Path.Join(game, "LIVE", "USER", "Client", "0", "Controls", "Mappings");

    /// <summary>Writes a layout with the given options lines (device entries).</summary>
    public static string WriteLayout(string path, string name, string options)
    {
        // The layout may sit in a subfolder that does not exist yet, such as pads/ or new/.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The header lists only a keyboard. The devices the tests look at come from the options
        // lines, and the single rebind gives the layout one bound action.
        File.WriteAllText(path, $"""
            <ActionMaps version="1" optionsVersion="2" rebindVersion="2" profileName="{name}">
             <CustomisationUIHeader label="{name}" description="" image="">
              <devices><keyboard instance="1"/></devices>
             </CustomisationUIHeader>
             {options}
             <actionmap name="spaceship_general"><action name="v_toggle_quantum_mode"><rebind input="kb1_k"/></action></actionmap>
            </ActionMaps>
            """);
        return path;
    }

    /// <summary>
    /// Each Product value is a device name, two spaces and a GUID in braces; the Properties test
    /// splits on two spaces and a brace to get the name back.
    /// </summary>
    public const string Keyboard = """<options type="keyboard" instance="1" Product="Keyboard  {615F819D-B299-49C8-B7F0-AC4630B72763}"/>""";
    /// <summary>
    /// There are two joysticks at instances 1 and 2 plus the keyboard. The first joystick's GUID is
    /// the one DeviceOverviewShowsTheShippedPictureOfADetectedJoystick registers.
    /// </summary>
    public const string TwoSticks = """
        <options type="joystick" instance="1" Product="T.16000M  {B10A044F-0000-0000-0000-504944564944}"/>
        <options type="joystick" instance="2" Product="Other Stick  {11111111-0000-0000-0000-504944564944}"/>
        """ + Keyboard;

    /// <summary>Sets the game folder back (the setting itself takes existing folders only).</summary>
    public static void SetGameFolder(string folder) =>
        typeof(ConfigSetting).GetField("starCitizenFolder", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Settings, folder);

    /// <summary>
    /// Polls the window's visual tree through TestApp.WaitFor until a visible T that passes match
    /// appears, so controls that are built after a tab switch or a binding update can still be
    /// found.
    /// </summary>
    static T Find<T>(Func<T, bool>? match = null) where T : Visual
    {
        T? found = null;
        // The assignment inside the condition keeps the match that ended the wait, which is then
        // returned.
        TestApp.WaitFor(() => (found = TestApp.Start().GetVisualDescendants().OfType<T>().FirstOrDefault(v => v.IsEffectivelyVisible && (match == null || match(v)))) != null);
        return found!;
    }

    /// <summary>A mouse event on the control itself (pointer hit tests need a fresh frame of the one window in each test's app).</summary>
    static PointerEventArgs Mouse(RoutedEvent routedEvent, Visual on) => routedEvent == InputElement.PointerPressedEvent
        ? new PointerPressedEventArgs(on, new Avalonia.Input.Pointer(0, PointerType.Mouse, true), TestApp.Start(), Centre(on), 0, new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None)
        : new PointerEventArgs(routedEvent, on, new Avalonia.Input.Pointer(0, PointerType.Mouse, true), TestApp.Start(), Centre(on), 0, PointerPointProperties.None, KeyModifiers.None);

    /// <summary>
    /// This is the visual's centre in window coordinates; for example, a 40 by 20 control placed at
    /// (100, 50) gives (120, 60).
    /// </summary>
    static Point Centre(Visual visual) => visual.TranslatePoint(new Point(visual.Bounds.Width / 2, visual.Bounds.Height / 2), TestApp.Start())!.Value;

    [AvaloniaFact]
    public void DeviceOverviewOpensADevicePictureWithHotspotsPointerAndToggle()
    {
        TestApp.Start();
        var overview = Main.BindingWorkspace.DeviceOverview;
        string folder = Directory.CreateDirectory(Path.Join(TestApp.Home, "device")).FullName;
        // An empty 800 by 600 bitmap saved as PNG is the picture, and the XML names it with the
        // space in its name.
        using (var picture = new RenderTargetBitmap(new PixelSize(800, 600)))
            picture.Save(Path.Join(folder, "my pad.png"));
        File.WriteAllText(Path.Join(folder, "pad.xml"), """
            <DeviceImage Version="1"><Image>my pad.png</Image><Products><Name>Test Pad</Name></Products>
             <Hotspots><Hotspot X="400" Y="100" R="10">Button 1</Hotspot><Hotspot X="200" Y="300" R="10">Button 2</Hotspot></Hotspots>
            </DeviceImage>
            """);

        foreach (var shown in Main.NotificationGroupViewModel.Notifications)
            shown.CloseCommand.Execute(null);
        StandIn.Next = Path.Join(folder, "pad.xml");
        Main.OpenDeviceImageConfig.Execute().Subscribe();
        TestApp.WaitFor(() => overview.Name == "Test Pad");
        StandIn.Next = null;

        // Source keeps the picture's 800 pixel width, while the overview reports a display height
        // of 300 for the 600 pixel image.
        Assert.Equal((800, 300), (overview.Source!.Width, overview.DeviceImageHeight));
        Assert.Equal(new[] { "Button 1", "Button 2" }, overview.DeviceOverviewHotspotViewModels.Select(h => h.Name));
        var hotspot = Find<DeviceOverviewHotspot>(h => h.ViewModel.Name == "Button 1");
        var pointer = Find<HotspotPointer>().ViewModel;
        // Entering the hotspot shows the pointer line. It must end, to within one pixel, at the
        // horizontal centre of the button label that has the same name.
        hotspot.RaiseEvent(Mouse(InputElement.PointerEnteredEvent, hotspot));
        Assert.True(pointer.Visible);
        Assert.Equal(Centre(Find<DeviceButtonLabel>(l => l.ViewModel.Name == "Button 1")).X, pointer.EndPoint.X, 1);
        hotspot.RaiseEvent(Mouse(InputElement.PointerExitedEvent, hotspot));
        Assert.False(pointer.Visible);

        // The test relies on the overview's show/hide toggle being the first visible IconButton.
        // Each press flips Visible, and while the overview is hidden the icon is the double-right
        // one.
        var toggle = Find<IconButton>();
        toggle.RaiseEvent(Mouse(InputElement.PointerPressedEvent, toggle));
        Assert.False(overview.Visible);
        Assert.Equal("double-right-icon.png", overview.IconButton.Icon);
        toggle.RaiseEvent(Mouse(InputElement.PointerPressedEvent, toggle));
        Assert.True(overview.Visible);
    }

    [AvaloniaFact]
    public void DeviceOverviewShowsTheShippedPictureOfADetectedJoystick()
    {
        TestApp.Start();
        // The overview is switched off first, so the final check shows that loading a layout that
        // matches a detected joystick turns it back on.
        Main.BindingWorkspace.ShowDeviceOverview = false;
        // The GUID equals the first joystick's GUID in TwoSticks, and that match is what ties the
        // layout's device to this detected one.
        var joystick = StandIn.Joystick("T.16000M", Guid.Parse("B10A044F-0000-0000-0000-504944564944"));
        // The joystick is registered by hand. Unplug in the finally block marks it dead and waits
        // until the detector drops it, so later tests do not see it.
        DeviceDetector.RegisterDevice(joystick);
        try
        {
            Main.BindingWorkspace.LoadProfileXml(WriteLayout(Path.Join(TestApp.Home, "sticks", "sticks.xml"), "sticks", TwoSticks));
            // The shipped picture for this product has five hotspots.
            TestApp.WaitFor(() => Main.BindingWorkspace.DeviceOverview.Name == "T.16000M");
            Assert.Equal(5, Main.BindingWorkspace.DeviceOverview.DeviceOverviewHotspotViewModels.Count);
            Assert.True(Main.BindingWorkspace.DeviceOverview.Source != null && Main.BindingWorkspace.ShowDeviceOverview);
        }
        finally
        {
            StandIn.Unplug(joystick);
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public async Task PropertiesDevicesRenameCopyCommandMoveRemoveAddAndSave()
    {
        var window = TestApp.Start();
        var settings = Main.BindingWorkspace.ProfilePanel.ProfileSettings;
        // The layout sits at pads/devices.xml under Mappings, which gives the import command its
        // relative path.
        string path = WriteLayout(Path.Join(Mappings(GameFolder()), "pads", "devices.xml"), "devices", TwoSticks);
        // The Properties tab, index 2, is shown and its view awaited before the load, then
        // selected again after it, because the later checks need that tab on screen.
        Main.BindingWorkspace.ProfilePanel.TabIndex = 2;
        Find<ProfileSettings>();
        Main.BindingWorkspace.LoadProfileXml(path);
        // The load is done once the current profile writes back to this file.
        TestApp.WaitFor(() => Main.CurrentProfile.WritePath == path);
        Main.BindingWorkspace.ProfilePanel.TabIndex = 2;
        try
        {
            var name = Find<TextBox>(box => box.Text == "devices");
            var copy = Find<Button>(button => button.Content as string == "Copy to clipboard");
            // Moving focus from the name box to the copy button commits the typed name to the
            // profile, and the tab must stay on Properties.
            name.Focus();
            name.Text = "renamed";
            copy.Focus();
            Assert.Equal(("renamed", 2), (Main.CurrentProfile.ProfileName, Main.BindingWorkspace.ProfilePanel.TabIndex));

            // The import command quotes the layout's path relative to Mappings, with forward
            // slashes.
            Assert.Equal("pp_rebindKeys \"pads/devices.xml\"", settings.ImportCommand);
            copy.Command!.Execute(null);
            // A wait that holds at once gives the dispatcher a turn before the clipboard is read.
            TestApp.WaitFor(() => true);
            Assert.Equal(settings.ImportCommand, await window.Clipboard!.TryGetTextAsync());

            ProfileDevicesViewModel Row(string product) => settings.ProfileDevicesViewModels.Single(row => row.DeviceInstance.Product == product);
            // Advancing the first joystick's instance swaps the two sticks, so instances 1 and 2
            // become 2 and 1.
            settings.ProfileDevicesViewModels.First(row => row.DeviceInstance.Product == "T.16000M").NextInstanceId.Execute().Subscribe();
            Assert.Equal(("2", "1"), (Row("T.16000M").DeviceInstance.Instance, Row("Other Stick").DeviceInstance.Instance));
            // Removing the other stick, now at 1, moves the remaining joystick down to instance 1.
            Row("Other Stick").RemoveDevice.Execute().Subscribe();
            Assert.Equal("1", Row("T.16000M").DeviceInstance.Instance);

            // With no joystick registered, the detected list holds only the keyboard and the
            // mouse.
            Assert.Equal(new[] { "Keyboard", "Mouse" }, settings.DetectedDevicesViewModels.Select(d => d.DeviceInstance.Product));
            settings.DetectedDevicesViewModels.Single(d => d.DeviceInstance.Product == "Mouse").AddToProfile.Execute().Subscribe();
            Main.SaveCurrentProfile();

            var saved = XDocument.Load(path).Root!;
            Assert.Equal("renamed", saved.Attribute("profileName")!.Value);
            // Product names are cut at the two spaces before the GUID. The saved file must hold
            // exactly these four options, and Order makes the check independent of the order they
            // are written in.
            Assert.Equal(new[] { "joystick 1 T.16000M", "keyboard 1 Keyboard", "mouse 1 ", "mouse 2 Mouse" }, saved.Elements("options")
                .Select(o => $"{o.Attribute("type")!.Value} {o.Attribute("instance")!.Value} {o.Attribute("Product")!.Value.Split("  {")[0]}").Order());
        }
        finally
        {
            Main.BindingWorkspace.ProfilePanel.TabIndex = 0;
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public void ProfilesTabListsLayoutsOfTheGameFolderAndLoadsOrOpensThem()
    {
        TestApp.Start();
        var page = Main.BindingWorkspace.ProfilePanel.ControlProfileListPage;
        string game = GameFolder();
        string old = WriteLayout(Path.Join(Mappings(game), "old.xml"), "old layout", Keyboard);
        // The page starts on online profiles; setting the game folder below must bring the local
        // list into view.
        page.ShowOnlineProfiles();
        Main.BindingWorkspace.ProfilePanel.TabIndex = 1;
        var offUiThread = false;
        // This records whether any list change arrives off the UI thread, which the test checks at
        // the end.
        page.ControlProfileListItemViewModels.CollectionChanged += (_, _) => offUiThread |= !Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
        // Setting the folder to the Mappings path starts the listing of the layouts inside it.
        Main.MainSettingsViewModel.StarCitizenFolder = Mappings(game);
        try
        {
            Assert.True(page.LocalProfilesVisible);
            TestApp.WaitFor(() => page.ControlProfileListItemViewModels.Any(item => item.ProfileName == "old layout"));
            // A layout written after the listing, in a new subfolder, must still be picked up
            // while the page is shown, and the wait for it is longer.
            string added = WriteLayout(Path.Join(Mappings(game), "new", "new.xml"), "new layout", Keyboard);
            TestApp.WaitFor(() => page.ControlProfileListItemViewModels.Any(item => item.ProfileName == "new layout"), 3);
            var item = page.ControlProfileListItemViewModels.Single(item => item.ProfileName == "new layout");
            TestApp.WaitFor(() => true);
            // The window must show two list item views, one for each layout.
            Assert.Equal(2, TestApp.Start().GetVisualDescendants().OfType<GarviNex.Repository.Views.ControlProfileListItemView>().Count());
            Assert.Matches("^[0-9]+ seconds? ago$", item.LastChanged);
            // A profile never updated counts from its created date.
            Assert.Equal("2 days ago", new GarviNex.Repository.ViewModels.ControlProfileListItemViewModel(AvaloniaPlatform.Instance) { ControlProfile = new() { CreatedDate = DateTime.Now.AddDays(-2.5) } }.LastChanged);
            // This matches the version attribute in the written file.
            Assert.Equal("1", item.ControlProfile.Version);
            // FileName is relative to the Mappings folder.
            Assert.Equal(Path.Join("new", "new.xml"), item.FileName);
            Assert.False(offUiThread);

            item.LoadCommand!.Execute().Subscribe();
            TestApp.WaitFor(() => Main.CurrentProfile.WritePath == added);
            Assert.Equal(new[] { Path.GetDirectoryName(added) }, StandIn.Opened(() => item.OpenFolderCommand!.Execute().Subscribe(), 1));
        }
        finally
        {
            // An empty folder, set by reflection because the setting refuses folders that do not
            // exist, clears the folder for later tests.
            SetGameFolder("");
            Main.BindingWorkspace.ProfilePanel.TabIndex = 0;
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public void SettingsAreWrittenToConfigXmlAndReadBack()
    {
        TestApp.Start();
        var view = Main.MainSettingsViewModel;
        string game = GameFolder();
        try
        {
            view.SelectedVersion = "4.4.0";
            StandIn.Next = game;
            view.LocateStarCitizenFolderCommand.Execute(null);
            TestApp.WaitFor(() => view.StarCitizenFolder == Mappings(game));
            Assert.Equal("Currently set to " + game + Path.DirectorySeparatorChar, view.StarCitizenFolderDescription);
            view.AutoSaveProfile = true;
            view.SaveUsername("Pilot");

            // A new Config read from config.xml shows what reached the disk, not what the live
            // settings object holds.
            var read = new Config().LoadFile(Path.Join(AvaloniaPlatform.Instance.Config.UserFolder, "config.xml")).Settings;
            Assert.Equal(("4.4.0", Mappings(game), true, "Pilot"), (read.StarCitizenVersion, read.StarCitizenFolder, read.AutoSaveProfile, read.Username));
        }
        finally
        {
            StandIn.Next = null;
            // Putting back the version and clearing the other settings leaves config.xml as later
            // tests expect it.
            view.SelectedVersion = "4.5.0";
            view.AutoSaveProfile = false;
            view.SaveUsername("");
            SetGameFolder("");
        }
    }

    [AvaloniaFact]
    public void RestartToUpdateClearsTheMutedVersionAndReportsTheMissingLauncher()
    {
        TestApp.Start();
        // The conf lives in local app data under GarviNex, and its repository points at loopback
        // port 1.
        string conf = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviNex", LauncherConfigReader.CONF_FILE);
        File.WriteAllText(conf, "REPOSITORY=http://127.0.0.1:1/\nMUTEUPDATE=9.9.9\n");
        try
        {
            // A new view model reads the conf when it is built, so it sees the muted version
            // written just above.
            var view = new MainSettingsViewModel(AvaloniaPlatform.Instance);
            Assert.Equal((true, "Opted out of 9.9.9"), (view.UpdateVersionSetting, view.IgnoreVersionLabel));

            // Starting the update clears MUTEUPDATE in the conf, with a CRLF line end, and then
            // reports in a notification that the launcher program is missing.
            view.StartUpdate();
            Assert.Contains("MUTEUPDATE=\r\n", File.ReadAllText(conf));
            Assert.Equal("Unable to restart GarviNex missing GarviNex Launcher.exe", Main.NotificationGroupViewModel.Notifications.Last().Message);
        }
        finally
        {
            File.Delete(conf);
        }
    }

    [AvaloniaFact]
    public void DebugListenLogsAKeyPress()
    {
        var window = TestApp.Start();
        // The Debug view model is the content of the fourth tab.
        var debug = (DebugViewModel)((TabItem)Find<TabControl>().Items[3]!).Content!;
        // ListenCommand acts on IsListening: set to true it starts listening, and set to false in
        // the finally block it stops.
        debug.IsListening = true;
        debug.ListenCommand!.Execute().Subscribe();
        try
        {
            // A K press and release on the window must appear in the log as a line from keyboard
            // 1.
            window.KeyPressQwerty(PhysicalKey.K, RawInputModifiers.None);
            window.KeyReleaseQwerty(PhysicalKey.K, RawInputModifiers.None);
            TestApp.WaitFor(() => debug.TextLog.Contains("Keyboard 1: "), 5);
        }
        finally
        {
            debug.IsListening = false;
            debug.ListenCommand!.Execute().Subscribe();
        }
    }

    [AvaloniaFact]
    public void AboutShowsVersionAndBuildTimeAndHandsLinksToTheOpener()
    {
        TestApp.Start();
        var about = Main.AboutViewModel;
        string buildTxt = Path.Join(Path.GetDirectoryName(typeof(AboutViewModel).Assembly.Location), "build.txt");
        // The build.txt beside the assembly holds a name line and a build time line. BuildTime
        // shows that time as a short date and a short time in the current culture.
        File.WriteAllText(buildTxt, "GarviNex.Shared 1.2.3\n2024-05-06T07:08:09\n");
        try
        {
            Assert.Matches(@"^\d+\.\d+", about.VersionNumber);
            var built = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.Equal(built.ToShortDateString() + " " + built.ToShortTimeString(), about.BuildTime);
            // The library's link time of an assembly is its header's stamp, in seconds since 1970.
            var assembly = typeof(AboutViewModel).Assembly;
            using (var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(assembly.Location)))
                Assert.Equal(pe.PEHeaders.CoffHeader.TimeDateStamp, (int)(AlvoTro.AssemblyExtensions.GetLinkerTime(assembly, TimeZoneInfo.Utc) - DateTime.UnixEpoch).TotalSeconds);

            var opened = StandIn.Opened(() =>
            {
                about.VisitPatreonCommand.Execute().Subscribe();
                about.VisitTrelloCommand.Execute().Subscribe();
                about.JoinDiscordCommand.Execute().Subscribe();
            }, 3);
            Assert.Equal(new[] { "https://discord.example/example-invite", "https://patreon.example/user?u=0", "https://trello.example/b/example-board" }, opened.Order());
        }
        finally
        {
            File.Delete(buildTxt);
        }
    }

    [AvaloniaFact]
    public void NotificationsShowWithLinkAndDetailsCloseAndExpire()
    {
        TestApp.Start();
        var notifications = Main.NotificationGroupViewModel.Notifications;
        bool followed = false;
        // The success notification carries a link action that sets followed.
        NotifyUser.Success("Successfully shared profile", "Open link", () => followed = true);
        var success = notifications.Last();
        // Loading a missing file raises an error notification that shows its details.
        Main.BindingWorkspace.LoadProfileXml(Path.Join(TestApp.Home, "missing.xml"));
        var error = notifications.Last();

        var bar = Find<NotificationBar>(bar => bar.DataContext == success);
        // A click on the success bar's link button runs the action passed to Success.
        bar.GetVisualDescendants().OfType<Button>().First(button => button.Name == "linkActionButton")
            .RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        Assert.True(followed);
        Assert.True(error.Visible && error.ShowDetails);
        Assert.Contains("The file was not found", error.Message);

        // Closing the error only hides it, so it stays in the list, while the success notification
        // expires on its own and is removed.
        error.CloseCommand.Execute(null);
        Assert.False(error.Visible);
        TestApp.WaitFor(() => !notifications.Contains(success), 10);
        Assert.Contains(error, notifications);
    }

    [AvaloniaFact]
    public void QuitClosesTheMainWindow()
    {
        var window = TestApp.Start();
        var lifetime = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        var other = new Window();
        bool closed = false;
        other.Closed += (_, _) => closed = true;
        // A second window stands in as the main window, so quitting closes it instead of the test
        // window, which the finally block puts back.
        lifetime.MainWindow = other;
        try
        {
            Main.QuitCommand.Execute().Subscribe();
            Assert.True(closed);
        }
        finally
        {
            lifetime.MainWindow = window;
        }
    }
}
