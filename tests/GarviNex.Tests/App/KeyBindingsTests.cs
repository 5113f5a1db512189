/*
 * Drives the Key Bindings tab of a headless app: each test writes a layout with Open, loads it
 * through the binding workspace, acts through view models or simulated keys, mouse and StandIn
 * joysticks, and reads back the chips, grid and saved file. BindWith runs a bind on the UI thread
 * and feeds input only after it has begun listening, Search opens the search overlay by its
 * shortcut, and SaveDialog swaps the window's storage provider so Save as gets a chosen path.
 * Begin reloads the defaults and End clears filters and search and loads the default profile, so
 * every test starts alike.
 */
using AlvoTro.Device;
using AlvoTro.SCXML;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using GarviNex.ViewModels;
using GarviNex.Views;
using Avalonia;
using Avalonia.VisualTree;
using Avalonia.Platform.Storage;
using System.Reflection;
using System.Xml.Linq;
using GarviNex.Platform;
using Xunit;

namespace GarviNex.Tests.App;

/// <summary>
/// The Key Bindings tab's jobs, on layout files the tests write; each test leaves the default profile loaded.
/// </summary>
public class KeyBindingsTests : IDisposable
{
    static MainViewModel Main => MainViewModel.Instance!;
    static ProfileBindingsViewModel Bindings => Main.BindingWorkspace.ProfilePanel.ProfileBindings;

    /// <summary>Writes a layout with the given actionmap elements and opens it as File ▸ Open profile does.</summary>
    internal static string Open(string name, string actionMaps)
    {
        TestApp.Start();
        // Every call gets a fresh folder named by a new GUID under the test home, so layouts of
        // equal names never share a file, while the file itself stays name.xml for the save label
        // and navigation checks.
        string path = Path.Join(Directory.CreateDirectory(Path.Join(TestApp.Home, "layouts", Guid.NewGuid().ToString("N"))).FullName, name + ".xml");
        // The header declares one keyboard and one mouse instance; the actionmap text goes in
        // unchanged, so an empty string gives a layout with no rebinds of its own.
        File.WriteAllText(path, $"""
            <ActionMaps version="1" optionsVersion="2" rebindVersion="2" profileName="{name}">
             <CustomisationUIHeader label="{name}" description="" image="">
              <devices><keyboard instance="1"/><mouse instance="1"/></devices>
             </CustomisationUIHeader>
             {actionMaps}
            </ActionMaps>
            """);
        Assert.True(Main.BindingWorkspace.LoadProfileXml(path));
        return path;
    }

    static ActionMappingViewModel Action(string name) => Bindings.BindingsGroupViewModels
        .SelectMany(group => group.ActionMappingViewModels).First(action => action.Action == name);

    static string[] Chips(string name) => Action(name).RebindControlViewModels.Select(chip => chip.ActionRebind.Input).Order().ToArray();

    /// <summary>All actions with the inputs of their bindings, double taps marked.</summary>
    static string[] AllChips() => Bindings.BindingsGroupViewModels.SelectMany(group => group.ActionMappingViewModels)
        .Select(action => action.Action + ":" + string.Join(",", action.RebindControlViewModels.Select(chip => chip.ActionRebind.Input + (chip.DoubleTap ? "(2)" : "")).Order())).ToArray();

    static string[] VisibleActions() => Bindings.BindingsGroupViewModels.Where(group => group.Visible)
        .SelectMany(group => group.ActionMappingViewModels).Where(action => action.Visible).Select(action => action.Action).ToArray();

    /// <summary>Starts a bind as a click does (a job of the UI thread), then gives the input once it listens.</summary>
    static void BindWith<T>(Func<Task<T>> bind, System.Action input)
    {
        // started stays null until the UI thread runs the job, and comparing with a null DateTime?
        // is false, so the wait cannot end before the bind has begun; it then allows 150 ms for
        // listening to start.
        DateTime? started = null;
        var task = Dispatcher.UIThread.InvokeAsync(() => { started = DateTime.Now; return bind(); });
        TestApp.WaitFor(() => DateTime.Now > started?.AddMilliseconds(150));
        input();
        TestApp.WaitFor(() => task.IsCompleted);
    }

    static void Press(PhysicalKey key, RawInputModifiers modifiers = RawInputModifiers.None)
    {
        var window = TestApp.Start();
        // Down then up with the same modifiers; a held key such as Control must be pressed
        // separately, as the modifier bind test does.
        window.KeyPressQwerty(key, modifiers);
        window.KeyReleaseQwerty(key, modifiers);
    }

    /// <summary>Opens the keybind search with its shortcut, nothing having the focus, and types into its box.</summary>
    static KeybindSearchViewModel Search(string text)
    {
        var window = TestApp.Start();
        // With nothing focused, Ctrl+F reaches the window's shortcut rather than a text box;
        // typing waits until the search box has the focus.
        window.FocusManager?.ClearFocus();
        Press(PhysicalKey.F, RawInputModifiers.Control);
        TestApp.WaitFor(() => window.FocusManager?.GetFocusedElement() is TextBox { Name: "KeybindSearchInput" });
        window.KeyTextInput(text);
        return Bindings.KeybindSearchViewModel;
    }

    public KeyBindingsTests() => Begin();

    public void Dispose() => End();

    /// <summary>The app with the defaults of the version set (library tests read others).</summary>
    internal static void Begin()
    {
        TestApp.Start();
        Main.BindingWorkspace.LoadProfile();
    }

    internal static void End()
    {
        // Clears any only-bound or only-unbound choice and the search filter before the default
        // profile is loaded again.
        Bindings.CmdNothing.Execute().Subscribe();
        Bindings.CmdClearSearch.Execute().Subscribe();
        Profile.LoadDefault();
        TestApp.Start().MouseMove(new Point(1, 1)); // off the bindings
    }

    [AvaloniaFact]
    public void OpenProfileShowsItsNameAndRebindsOverTheDefaults()
    {
        Open("my layout", """<actionmap name="spaceship_general"><action name="v_toggle_quantum_mode"><rebind input="kb1_k"/></action></actionmap>""");

        // The save label takes the opened file's name after an access-key underscore.
        Assert.Equal("_Save my layout.xml", Main.SaveCommandText);
        Assert.Contains("my layout.xml", Main.NavigationLineViewModel.NavItems.Select(item => item.Name));
        // The file's kb1_k takes the keyboard default's place while the stick default on the same
        // action stays; Flight Ready, absent from the file, keeps its gamepad and keyboard
        // defaults.
        Assert.Equal(new[] { "js1_hat1_right", "kb1_k" }, Chips("v_toggle_quantum_mode"));
        Assert.Equal(new[] { "gp1_back", "kb1_r" }, Chips("v_flightready"));
    }

    [AvaloniaFact]
    public void FilterNarrowsTheGroupsAndBothViewsShowTheSameBindings()
    {
        // kb1_ with a trailing space leaves Landing Mode with no keyboard or mouse chip, so it is
        // the one action the unbound filter shows below.
        Open("filter", """<actionmap name="spaceship_general"><action name="v_toggle_landing_system"><rebind input="kb1_ "/></action></actionmap>""");
        // Both views become lines of action title and sorted chip texts; the group side keeps only
        // visible keyboard or mouse chips, so both sides cover the devices of this layout.
        string[] groupView() => Bindings.BindingsGroupViewModels.Where(group => group.Visible).SelectMany(group => group.ActionMappingViewModels)
            .Where(action => action.Visible).Select(action => action.ActionName + ":" + string.Join(",", action.RebindControlViewModels
                .Where(chip => chip.Visible && (chip.KeyboardIcon || chip.MouseIcon)).Select(chip => chip.Text).Order())).ToArray();
        string[] gridView() => Bindings.BindingsGridViewModel.Groups.SelectMany(group => group.Rows)
            .Select(row => row.ActionName + ":" + string.Join(",", row.Cells.SelectMany(cell => cell.Rebinds).Select(chip => chip.Text).Order())).ToArray();

        Bindings.ActionMappingFilter = "quantum";
        // The filter text matches Quantum Travel Mode, so only its group stays visible and only J,
        // its keyboard chip, shows.
        Assert.Equal(new[] { "Vehicles - Seats and General" }, Bindings.BindingsGroupViewModels.Where(group => group.Visible).Select(group => group.GroupName));
        Assert.Equal(new[] { "Quantum Travel Mode:J" }, groupView());

        Bindings.CmdClearSearch.Execute().Subscribe();
        Bindings.CmdOnlyUnbound.Execute().Subscribe();
        Assert.Equal(new[] { "Landing Mode:" }, groupView());
        Assert.Equal(groupView(), gridView());
        Bindings.CmdOnlyBound.Execute().Subscribe();
        Assert.Contains("Flight Ready:R", groupView());
        Assert.Equal(groupView(), gridView());
        Bindings.CmdNothing.Execute().Subscribe();
        // With no filter every action of the shipped defaults shows, 28 of them.
        Assert.Equal(28, groupView().Length);
        Assert.Equal(groupView(), gridView());

        Bindings.CmdViewGrid.Execute().Subscribe();
        var window = TestApp.Start();
        // Layout runs first so the grid's RebindControls exist in the visual tree; their texts
        // must follow the header columns in order.
        window.UpdateLayout();
        var header = window.GetVisualDescendants().OfType<BindingGridView>().Single().GetVisualDescendants().OfType<RebindControl>()
            .Select(view => ((RebindControlViewModel)view.DataContext!).Text);
        Assert.Equal(Bindings.BindingsGridViewModel.Header.Columns.Select(column => column.RebindControlViewModel!.Text), header);
        Bindings.CmdViewGroups.Execute().Subscribe();
    }

    [AvaloniaFact]
    public void TheGridListsKeyboardMouseThenSticksAndCellsOfAnOldGridNoLongerFollowBindings()
    {
        Open("grid", """
            <options type="joystick" instance="2" Product="Other Stick  {11111111-0000-0000-0000-504944564944}"/>
            <options type="joystick" instance="1" Product="T.16000M  {B10A044F-0000-0000-0000-504944564944}"/>
            <options type="keyboard" instance="1" Product="Keyboard  {615F819D-B299-49C8-B7F0-AC4630B72763}"/>
            <options type="mouse" instance="1" Product="Mouse  {615F819D-B299-49C8-B7F0-AC4630B72764}"/>
            """);
        var grid = Bindings.BindingsGridViewModel;
        // The options list the second stick first, yet the header is ordered keyboard, mouse, then
        // sticks by instance.
        Assert.Equal(new[] { "Keyboard 1", "Mouse 1", "Joystick 1", "Joystick 2" }, grid.Header.Columns.Select(column => column.RebindControlViewModel!.Text));

        // Looked up afresh on each call; old keeps the cell of the grid built before the
        // only-bound filter rebuilt it.
        BindingsGridViewModel.GridCell Exit() => grid.Groups.SelectMany(group => group.Rows).First(row => row.ActionName == "Exit Seat").Cells[0];
        var old = Exit();
        Bindings.CmdOnlyBound.Execute().Subscribe();
        Profile.Instance.SetRebind("spaceship_general", "v_exit", Rebind.Construct("kb1_u"));
        // The old cell still shows Y, Exit Seat's keyboard default, while the current grid's cell
        // shows the new u.
        Assert.Equal(("Y", "u"), (old.Text, Exit().Text));
    }

    [AvaloniaFact]
    public void AnActionViewGivenAnotherActionShowsOnlyThatActionListening()
    {
        Open("view", "");
        var view = new ActionMapping { DataContext = Action("v_exit") };
        // The view gets Exit Seat first and then Flight Ready, so only Flight Ready's bind may
        // light its border.
        view.DataContext = Action("v_flightready");
        var border = view.FindControl<Border>("MappingBorder")!;
        var listening = new List<bool>();
        foreach (var action in new[] { "v_exit", "v_flightready" })
            BindWith(() => { var bind = Action(action).Bind(); listening.Add(border.Classes.Contains("listening")); return bind; }, () => Press(PhysicalKey.Escape));
        view.DataContext = null;
        Assert.Equal(new[] { false, true }, listening);
    }

    [AvaloniaFact]
    public void BindTakesAKeyAModifierCombinationOrAMouseButtonAndEscapeCancels()
    {
        Open("bind", "");
        var window = TestApp.Start();
        var landing = Action("v_toggle_landing_system");

        BindWith(landing.Bind, () => Press(PhysicalKey.K));
        // K replaces Landing Mode's keyboard default, leaving kb1_k as its only chip.
        Assert.Equal(new[] { "kb1_k" }, Chips("v_toggle_landing_system"));

        // Left Control is held across the K press, which binds lctrl+k in place of kb1_k; the next
        // bind is cancelled with Escape and leaves it.
        BindWith(landing.Bind, () =>
        {
            window.KeyPressQwerty(PhysicalKey.ControlLeft, RawInputModifiers.Control);
            Press(PhysicalKey.K, RawInputModifiers.Control);
            window.KeyReleaseQwerty(PhysicalKey.ControlLeft, RawInputModifiers.None);
        });
        BindWith(landing.Bind, () => Press(PhysicalKey.Escape));
        Assert.Equal(new[] { "kb1_lctrl+k" }, Chips("v_toggle_landing_system"));

        var grid = Bindings.BindingsGridViewModel;
        // The mouse column is found by device type, so this cell's bind listens for the mouse; the
        // keybind overlay is shown while it waits and hidden after the right click, which binds
        // mo1_mouse2.
        var cell = grid.Groups.SelectMany(group => group.Rows).First(row => row.ActionName == "Landing Mode")
            .Cells[grid.Header.Columns.ToList().FindIndex(column => column.Device!.Type == AlvoTro.Device.DeviceType.Mouse)];
        BindWith(async () => { var bind = cell.Bind(); Assert.IsType<KeybindOverlayViewModel>(Main.OverlayViewModel.InnerViewModel); await bind; return 0; },
            () => { window.MouseDown(window.Bounds.Center, MouseButton.Right); window.MouseUp(window.Bounds.Center, MouseButton.Right); });
        Assert.False(Main.OverlayViewModel.IsVisible);
        Assert.Equal(new[] { "kb1_lctrl+k", "mo1_mouse2" }, Chips("v_toggle_landing_system"));

        Bindings.CmdNothing.Execute().Subscribe();
        Assert.Equal(new[] { "LCtrl + k", "Mouse 2" }, grid.Groups.SelectMany(group => group.Rows).First(row => row.ActionName == "Landing Mode").Cells.Select(cell => cell.Text).Order());
    }

    [AvaloniaFact]
    public void AButtonOfADetectedJoystickIsBoundAndSaved()
    {
        string path = Open("joystick", "");
        // A StandIn joystick is registered with the detector and unplugged in finally, so no other
        // test meets it.
        var stick = StandIn.Joystick("Bind Stick", Guid.NewGuid());
        DeviceDetector.RegisterDevice(stick);
        try
        {
            string button = $"js{stick.Instance}_button4";
            BindWith(Action("v_toggle_landing_system").Bind, () => ((StandIn)(object)stick).Press(74)); // button 74 ends the listen
            // After the listen ended by button 74, Landing Mode keeps only its keyboard default
            // kb1_n.
            Assert.Equal(new[] { "kb1_n" }, Chips("v_toggle_landing_system"));
            BindWith(Action("v_toggle_landing_system").Bind, () => ((StandIn)(object)stick).Press(3));
            // Button index 3 is written as button4.
            Assert.Equal(new[] { button, "kb1_n" }, Chips("v_toggle_landing_system"));
            // An axis reported at its centre is not taken; the one pushed after it is.
            BindWith(Action("v_yaw").Bind, () =>
            {
                ((StandIn)(object)stick).Move(DeviceInputAxis.Z, 32768);
                var settled = DateTime.Now.AddMilliseconds(300);
                TestApp.WaitFor(() => DateTime.Now > settled);
                ((StandIn)(object)stick).Move(DeviceInputAxis.Y, 0);
            });
            Assert.Contains($"js{stick.Instance}_y", Chips("v_yaw"));

            Main.SaveProfileXmlCommand.Execute().Subscribe();
            // The test waits until the file on disk holds the stick button.
            TestApp.WaitFor(() => File.ReadAllText(path).Contains(button));
        }
        finally
        {
            StandIn.Unplug(stick);
        }
    }

    [AvaloniaFact]
    public void AJoystickPluggedInAfterAnotherLeftTakesTheFreedInstance()
    {
        var first = StandIn.Joystick("First Stick", Guid.NewGuid());
        var second = StandIn.Joystick("Second Stick", Guid.NewGuid());
        var third = StandIn.Joystick("Third Stick", Guid.NewGuid());
        DeviceDetector.RegisterDevice(first);
        DeviceDetector.RegisterDevice(second);
        // The first stick's instance is noted before it is unplugged; the third, registered while
        // the second is still in, must take it.
        int freed = first.Instance;
        StandIn.Unplug(first);
        DeviceDetector.RegisterDevice(third);
        StandIn.Unplug(second);
        StandIn.Unplug(third);
        Assert.Equal(freed, third.Instance);
        Assert.NotEqual(second.Instance, third.Instance);
    }

    [AvaloniaFact]
    public void JoysticksRegisteredWhileAnotherThreadGoesThroughTheDevicesAreAllDetected()
    {
        var sticks = Enumerable.Range(0, 100).Select(i => StandIn.Joystick("Stick " + i, Guid.NewGuid())).ToList();
        // One thread adds and removes an input handler in a loop while this one registers 100
        // sticks, so both go through the detector's devices at once.
        DeviceInputEvent handler = (_, _) => { };
        Exception? failure = null;
        bool done = false;
        var reader = new Thread(() =>
        {
            // An exception is kept in failure and asserted on the test thread after Join.
            try
            {
                while (!Volatile.Read(ref done))
                {
                    DeviceDetector.AddInputHandler(handler);
                    DeviceDetector.RemoveInputHandler(handler);
                }
            }
            catch (Exception e) { failure = e; }
        });
        reader.Start();
        sticks.ForEach(DeviceDetector.RegisterDevice);
        Volatile.Write(ref done, true);
        reader.Join();
        // Detection is read before the sticks are marked dead and unplugged, and the asserts come
        // last so that cleanup runs even when they fail.
        bool allDetected = sticks.All(DeviceDetector.GetDetectedDevices().Contains);
        sticks.ForEach(stick => ((StandIn)(object)stick).Alive = false);
        sticks.ForEach(StandIn.Unplug);
        Assert.Null(failure);
        Assert.True(allDetected);
    }

    [AvaloniaFact]
    public async Task ListenAsyncWaitsForTheNextInputOfADetectedJoystickAndReturnsIt()
    {
        var stick = StandIn.Joystick("Listen Stick", Guid.NewGuid());
        DeviceDetector.RegisterDevice(stick);
        // The stick's handler count before listening; it must be the same after the listen
        // returns, so the listener removes what it added.
        int handlers = ((StandIn)(object)stick).Handlers;
        try
        {
            var listen = new DeviceInputListener().ListenAsync();
            // With no input for 300 ms the listen must still be waiting.
            await Task.Delay(300);
            Assert.False(listen.IsCompleted);
            ((StandIn)(object)stick).Press(3);
            Assert.Equal($"js{stick.Instance}_button4", (await listen)?.Setting);
            Assert.Equal(handlers, ((StandIn)(object)stick).Handlers);
        }
        finally
        {
            StandIn.Unplug(stick);
        }
    }

    [AvaloniaFact]
    public void ABindingAnotherActionUsesShowsTheCollisionMark()
    {
        Open("collision", """<actionmap name="spaceship_general"><action name="v_exit"><rebind input="kb1_r"/></action></actionmap>""");
        var flightReady = Action("v_flightready").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_r");
        // v_exit on kb1_r meets Flight Ready's default; the text lists both titles under a header
        // line.
        Assert.Equal("Collision between\nFlight Ready\nExit Seat", flightReady.CollisionText);

        BindWith(Action("v_toggle_landing_system").Bind, () => Press(PhysicalKey.R));
        var landing = Action("v_toggle_landing_system").RebindControlViewModels.Single();
        Assert.True(landing.HasCollision);
        Assert.Equal("Collision between\nFlight Ready\nExit Seat\nLanding Mode", landing.CollisionText);
        // Binding Landing Mode to R adds a third, and every chip on that input then shows the same
        // text.
        Assert.Equal(landing.CollisionText, flightReady.CollisionText);
    }

    [AvaloniaFact]
    public void TheBindingMenuSetsDoubleTapAndUnbindsAndSpaceOverABindingRemovesIt()
    {
        Open("menu", """
            <actionmap name="spaceship_general"><action name="v_flightready"><rebind input="kb1_k"/><rebind input="mo1_mouse2"/></action>
            <action name="v_exit"><rebind input="kb1_u"/></action></actionmap>
            """);
        var chip = Action("v_flightready").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_k");

        chip.DoubleTapCommand.Execute().Subscribe();
        Assert.Equal("Remove double tap", chip.DoubleTapCommandHeader);
        chip.DoubleTapCommand.Execute().Subscribe();
        Assert.Equal("Set double tap", chip.DoubleTapCommandHeader);

        Action("v_flightready").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "mo1_mouse2").RemoveCommand.Execute().Subscribe();
        // mo1_mouse2 came from the file; removing it leaves the file's kb1_k and the gamepad
        // default.
        Assert.Equal(new[] { "gp1_back", "kb1_k" }, Chips("v_flightready"));
        chip.RemoveCommand.Execute().Subscribe();
        // Removing kb1_k brings back the keyboard default kb1_r.
        Assert.Equal(new[] { "gp1_back", "kb1_r" }, Chips("v_flightready"));

        var window = TestApp.Start();
        Main.NotificationGroupViewModel.Notifications.Clear(); // closed, as they would cover the bindings
        // The filter puts Exit Seat's chips on screen; layout runs so their position can be read,
        // and the mouse is moved inside the kb1_u chip before Space.
        Bindings.ActionMappingFilter = "Exit Seat";
        window.UpdateLayout();
        var view = window.GetVisualDescendants().OfType<RebindControl>().First(view => view.DataContext is RebindControlViewModel { ActionRebind.Input: "kb1_u" });
        window.MouseMove(view.TranslatePoint(new Point(10, 10), window)!.Value);
        Press(PhysicalKey.Space);
        // Space removes kb1_u and Exit Seat gets its defaults gp1_y and kb1_y back.
        Assert.Equal(new[] { "gp1_y", "kb1_y" }, Chips("v_exit"));
    }

    [AvaloniaFact]
    public void KeybindSearchFindsActionsVehiclesAndButtonsEnterAppliesEscapeCancels()
    {
        Open("search", "");

        Search("quantum");
        Press(PhysicalKey.Enter);
        // Enter closes the overlay and applies the typed text as the filter.
        Assert.False(Main.OverlayViewModel.IsVisible);
        Assert.Equal(new[] { "v_toggle_quantum_mode" }, VisibleActions());
        Assert.Equal("quantum", Bindings.ActionMappingFilterValue);

        Search("flight");
        Press(PhysicalKey.Escape);
        Assert.False(Main.OverlayViewModel.IsVisible);
        // Escape closes it without applying flight, so the quantum filter stays.
        Assert.Equal(new[] { "v_toggle_quantum_mode" }, VisibleActions());

        var search = Search("arrow");
        search.SelectVehicle(search.SuggestedVehicles.Single());
        // Choosing the one vehicle suggested for arrow shows its actions in this order.
        Assert.Equal(new[] { "v_flightready", "v_strafe_forward", "v_strafe_back", "v_attack1_group1", "v_attack1_group2" }, VisibleActions());

        foreach (var (text, device, action) in new[] { ("Left Shift", 0, "v_afterburner"), ("Middle Mouse", 1, "v_weapon_cycle_fire_mode"),
            ("Joystick Button 3", 2, "v_afterburner"), ("Gamepad Back", 3, "v_flightready") })
        {
            search = Search(text);
            var buttons = search.SuggestedButtons;
            // The number in each tuple picks the keyboard, mouse, joystick or gamepad suggestions,
            // from which exactly one must match the text.
            search.SelectButton(new[] { buttons.KeyboardButtons, buttons.MouseButtons, buttons.JoystickButtons, buttons.GamepadButtons }[device].Single());
            Assert.Equal(new[] { action }, VisibleActions());
        }

        Search("quantum");
        Press(PhysicalKey.Enter);
        Assert.Equal(new[] { "v_toggle_quantum_mode" }, VisibleActions());
    }

    [AvaloniaFact]
    public void AnActionOfTwoMapsWithOneTitleIsFoundAndSavedUnderItsOwnMap()
    {
        var groups = AvaloniaPlatform.Instance.Config.LocalizationService.BindableGroups;
        var movement = groups.Single(group => group.Name == "spaceship_movement");
        string title = movement.Title;
        // The movement group gets the general group's title so two maps show under one name; the
        // title is put back in finally as the service is shared.
        movement.Title = groups.Single(group => group.Name == "spaceship_general").Title;
        try
        {
            string path = Open("merged", """<actionmap name="spaceship_movement"><action name="v_strafe_up"><rebind input="kb1_u"/></action></actionmap>""");
            Search("strafe up");
            Press(PhysicalKey.Enter);
            Assert.Equal(new[] { "v_strafe_up" }, VisibleActions());

            Main.SaveProfileXmlCommand.Execute().Subscribe();
            // The save is awaited by watching for spaceship_general in the file, then v_strafe_up
            // must still sit in the spaceship_movement actionmap.
            TestApp.WaitFor(() => File.ReadAllText(path).Contains("spaceship_general"));
            Assert.Equal("spaceship_movement", XDocument.Load(path).Descendants("action")
                .Single(action => action.Attribute("name")!.Value == "v_strafe_up").Parent!.Attribute("name")!.Value);
        }
        finally
        {
            movement.Title = title;
        }
    }

    [AvaloniaFact]
    public void SaveWritesTheLayoutBackAndItReadsBackTheSame()
    {
        string path = Open("save", """<actionmap name="spaceship_general"><action name="v_toggle_quantum_mode"><rebind input="kb1_k"/></action></actionmap>""");
        BindWith(Action("v_exit").Bind, () => Press(PhysicalKey.U));
        Action("v_exit").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_u").DoubleTapCommand.Execute().Subscribe();
        var shown = AllChips();

        Main.SaveProfileXmlCommand.Execute().Subscribe();
        TestApp.WaitFor(() => File.ReadAllText(path).Contains("kb1_u"));
        Assert.True(Main.BindingWorkspace.LoadProfileXml(path));
        Assert.Equal(shown, AllChips());
    }

    [AvaloniaFact]
    public void SaveAsWritesANewXmlAndIgnoresANameWithoutXml()
    {
        string path = Open("original", """<actionmap name="spaceship_general"><action name="v_toggle_quantum_mode"><rebind input="kb1_k"/></action></actionmap>""");
        Action("v_toggle_quantum_mode").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_k").DoubleTapCommand.Execute().Subscribe();
        var shown = AllChips();
        string copy = Path.Join(Path.GetDirectoryName(path), "copy");

        SaveDialog.Answer(copy, () => Main.SaveProfileXmlAsCommand.Execute().Subscribe());
        // A name without .xml writes nothing and leaves the write path on the opened file.
        Assert.False(File.Exists(copy));
        Assert.Equal(path, Main.CurrentProfile.WritePath);

        SaveDialog.Answer(copy + ".xml", () => Main.SaveProfileXmlAsCommand.Execute().Subscribe());
        TestApp.WaitFor(() => File.Exists(copy + ".xml"));
        // After Save as, the save label names the copy, and reading it back shows the same chips.
        Assert.Equal("_Save copy.xml", Main.SaveCommandText);
        Assert.True(Main.BindingWorkspace.LoadProfileXml(copy + ".xml"));
        Assert.Equal(shown, AllChips());
    }

    [AvaloniaFact]
    public void AutoSavingWritesEachChangeAtOnce()
    {
        string path = Open("auto", """<actionmap name="spaceship_general"><action name="v_exit"><rebind input="kb1_u"/></action></actionmap>""");
        var settings = MainSettingsViewModel.Instance;
        settings.AutoSaveProfile = true;
        try
        {
            Action("v_exit").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_u").DoubleTapCommand.Execute().Subscribe();
            // Each change must reach the file with auto-save on and no save command; the double
            // tap shows as activationMode double_tap on kb1_u.
            TestApp.WaitFor(() => File.ReadAllText(path).Contains("activationMode=\"double_tap\" input=\"kb1_u\""), 2);
            BindWith(Action("v_flightready").Bind, () => Press(PhysicalKey.K));
            TestApp.WaitFor(() => File.ReadAllText(path).Contains("kb1_k"), 2);
            Action("v_flightready").RebindControlViewModels.First(chip => chip.ActionRebind.Input == "kb1_k").RemoveCommand.Execute().Subscribe();
            TestApp.WaitFor(() => !File.ReadAllText(path).Contains("kb1_k"), 2);
        }
        finally
        {
            // Auto-save is turned off in finally so later tests do not write on each change.
            settings.AutoSaveProfile = false;
        }
    }
}

/// <summary>
/// The main window's save dialog, answering with the path a test gives (headless windows have
/// none, and Avalonia's storage types cannot be implemented in code).
/// </summary>
public class SaveDialog : DispatchProxy
{
    /// <summary>
    /// The path this proxy answers with; set right after creation, as DispatchProxy builds the
    /// instance itself.
    /// </summary>
    string answer = "";

    public static void Answer(string path, System.Action save)
    {
        var window = TestApp.Start();
        // The window's _storageProvider field is swapped by reflection for a proxy answering with
        // the path, and the original is restored in finally.
        var field = typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var original = field.GetValue(window);
        field.SetValue(window, Create<IStorageProvider>(path));
        try
        {
            save();
            TestApp.WaitFor(() => true);
        }
        finally
        {
            field.SetValue(window, original);
        }
    }

    static T Create<T>(string path) where T : class
    {
        // Create<T, SaveDialog> makes a new SaveDialog implementing T, so the storage provider and
        // the file it returns are separate proxies sharing one answer.
        T proxy = Create<T, SaveDialog>();
        ((SaveDialog)(object)proxy).answer = path;
        return proxy;
    }

    /// <summary>
    /// SaveFilePickerAsync yields a file proxy whose Path is the answer as a Uri and whose Name is
    /// its last part, such as copy.xml; any other member throws NotSupportedException, so an
    /// unexpected call fails the test.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args) => method?.Name switch
    {
        "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Create<IStorageFile>(answer)),
        "get_Path" => new Uri(answer),
        "get_Name" => Path.GetFileName(answer),
        _ => throw new NotSupportedException(method?.Name),
    };
}
