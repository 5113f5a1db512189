/*
 * Exercises the keybinding module's rules through the running app: which actions collide on one
 * input, how rebinds of an earlier profile are kept out, how removing a rebind restores the
 * default, how mouse buttons and file pickers report, and when a profile is saved or a chip
 * recolours. Changes to shared settings (an action's States, auto-save, the next picked path) are
 * undone in finally blocks.
 */
using AlvoTro.Keybinding;
using AlvoTro.SCXML;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using GarviNex.Platform;
using GarviNex.ViewModels;
using Xunit;

namespace GarviNex.Tests.App;

/// <summary>
/// The rules the Key Bindings jobs rest on, in the library as the app runs it.
/// </summary>
public class KeyBindingsRulesTests : IDisposable
{
    static KeybindingModule Module => AvaloniaPlatform.Instance.GetModule<KeybindingModule>();

    public KeyBindingsRulesTests() => KeyBindingsTests.Begin();

    public void Dispose() => KeyBindingsTests.End();

    [AvaloniaFact]
    public void TwoActionsOfOneActionMapOnOneInputCollideButNotWithAnActionOfAnotherState()
    {
        KeyBindingsTests.Open("rules", """
            <actionmap name="spaceship_general"><action name="v_flightready"><rebind input="kb1_u"/></action><action name="v_exit"><rebind input="kb1_u"/></action></actionmap>
            <actionmap name="player"><action name="moveforward"><rebind input="kb1_u"/></action></actionmap>
            """);

        var collisions = Module.RebindCollisionDetector.GetCollisions(Rebind.Construct("kb1_u"), "spaceship_general", "v_flightready");

        // v_exit and v_flightready share kb1_u in spaceship_general, and the list includes the
        // action asked about; moveforward is on kb1_u too but in the player map, of another state,
        // so it is absent.
        Assert.Equal(new[] { "v_exit", "v_flightready" }, collisions.Select(action => action.Name).Order());

        // A third action on the input is one collision, reported once.
        int detected = 0;
        void count(object sender, RebindCollisionEventArgs args) => detected++;
        Module.RebindCollisionDetector.CollisionDetected += count;
        Profile.Instance.SetRebind("spaceship_general", "v_toggle_landing_system", Rebind.Construct("kb1_u"));
        Module.RebindCollisionDetector.CollisionDetected -= count;
        Assert.Equal(1, detected);
    }

    [AvaloniaFact]
    public void AnActionWithoutStatesCollidesInEveryState()
    {
        var exit = AvaloniaPlatform.Instance.Config.GetBindableActionFromName("v_exit", "spaceship_general");
        var states = exit.States;
        exit.States = [];
        try
        {
            // Initialize runs after States is emptied and again in finally after it is restored,
            // so the detector works from each state of v_exit.
            Module.RebindCollisionDetector.Initialize();
            KeyBindingsTests.Open("no states", """<actionmap name="spaceship_general"><action name="v_exit"><rebind input="kb1_r"/></action></actionmap>""");
            string[] collisions(string input, string action) =>
                Module.RebindCollisionDetector.GetCollisions(Rebind.Construct(input), "spaceship_general", action).Select(a => a.Name).Order().ToArray();
            // With v_exit stateless, its kb1_r meets Flight Ready's default kb1_r; moved to kb1_n,
            // it meets Landing Mode's default there, asked from Landing Mode's side.
            Assert.Equal(new[] { "v_exit", "v_flightready" }, collisions("kb1_r", "v_exit"));

            Profile.Instance.SetRebind("spaceship_general", "v_exit", Rebind.Construct("kb1_n"));
            Assert.Equal(new[] { "v_exit", "v_toggle_landing_system" }, collisions("kb1_n", "v_toggle_landing_system"));
        }
        finally
        {
            exit.States = states;
            Module.RebindCollisionDetector.Initialize();
        }
    }

    [AvaloniaFact]
    public void OnlyRebindsOfTheCurrentProfileAreForwardedOnceAndCheckedForCollisions()
    {
        KeyBindingsTests.Open("earlier", "");
        var earlier = Profile.Instance;
        KeyBindingsTests.Open("current", "");
        Module.Profile = Profile.Instance; // set again, as a load does
        int forwarded = 0;
        void count(object sender, ProfileRebindEventArgs args) => forwarded++;
        Module.ProfileRebindComplete += count;
        Profile.Instance.SetRebind("spaceship_general", "v_exit", Rebind.Construct("kb1_u"));
        // The earlier profile is no longer Profile.Instance, so its change must neither raise
        // ProfileRebindComplete nor reach the detector.
        earlier.SetRebind("spaceship_general", "v_exit", Rebind.Construct("kb1_r"));
        Module.ProfileRebindComplete -= count;
        Assert.Equal(1, forwarded);
        // Flight Ready holds kb1_r by default; had the earlier profile's v_exit on kb1_r been
        // taken in, the two would collide and this list would not be empty.
        Assert.Empty(Module.RebindCollisionDetector.GetCollisions(Rebind.Construct("kb1_r"), "spaceship_general", "v_flightready"));
    }

    [AvaloniaFact]
    public void RemovingARebindRestoresTheDefault()
    {
        KeyBindingsTests.Open("rules", """<actionmap name="spaceship_general"><action name="v_flightready"><rebind input="kb1_k"/></action></actionmap>""");

        Profile.Instance.RemoveRebind("spaceship_general", "v_flightready", Rebind.Construct("kb1_k"));

        var keyboard = Module.ProfileManager.GetRebinds("spaceship_general", "v_flightready").Single(rebind => rebind.Type == InterfaceType.Keyboard);
        // With the file's kb1_k removed, the keyboard binding falls back to the shipped kb1_r and
        // is flagged as a default.
        Assert.Equal("kb1_r", keyboard.Input);
        Assert.True(keyboard.IsDefaultKeybind);

        // Each default of the shipped defaults (the mouse's too) comes back as it was.
        foreach (var map in Profile.CreateFromDefault().GetActionMaps())
            foreach (var action in map.Actions)
                foreach (var rebind in action.Rebinds)
                {
                    Profile.Instance.RemoveRebind(map.Name, action.Name, rebind);
                    Assert.Contains(rebind.Input, Module.ProfileManager.GetRebinds(map.Name, action.Name).Select(restored => restored.Input));
                }
    }

    [AvaloniaFact]
    public void AMouseButtonPressedOrReleasedWhileAnotherIsHeldIsTheOneReported()
    {
        var window = TestApp.Start();
        var mouse = new AvaloniaMouse();
        var events = new List<string>();
        mouse.InputReceived += (_, args) => events.Add((args.Pressed ? "+" : "-") + args.Button);
        mouse.Monitor();
        try
        {
            window.MouseDown(new Point(1, 1), MouseButton.Right);
            // The left press arrives with the right button still in its modifiers; the event must
            // name the left button, not the held one.
            window.MouseDown(new Point(1, 1), MouseButton.Left, RawInputModifiers.RightMouseButton);
            window.MouseUp(new Point(1, 1), MouseButton.Left, RawInputModifiers.RightMouseButton);
            window.MouseUp(new Point(1, 1), MouseButton.Right);
        }
        finally
        {
            mouse.Dispose();
        }

        // Left reports as 0 and right as 1: right down, left down, left up, right up gives +1, +0,
        // -0, -1.
        Assert.Equal(new[] { "+1", "+0", "-0", "-1" }, events);
    }

    [AvaloniaFact]
    public void TheFilePickersHandBackThePathOnDisk()
    {
        // UIHelper is found by name and its picker methods called through Invoke, each passed an
        // empty string and a callback that receives the chosen path.
        var pickers = typeof(MainViewModel).Assembly.GetType("GarviNex.UIHelper")!;
        string path = Path.Join(TestApp.Home, "my layouts", "a b.xml");
        string? opened = null, saved = null;
        StandIn.Next = path;
        try
        {
            pickers.GetMethod("OpenFileDialog")!.Invoke(null, ["", (System.Action<string>)(chosen => opened = chosen)]);
            TestApp.WaitFor(() => opened != null);
        }
        finally
        {
            StandIn.Next = null;
        }
        SaveDialog.Answer(path, () => pickers.GetMethod("SaveFileDialog")!.Invoke(null, ["", (System.Action<string>)(chosen => saved = chosen)]));

        // Folder and file names hold spaces, so both callbacks must get the plain path, not a URI
        // form of it.
        Assert.Equal((path, path), (opened, saved));
    }

    [AvaloniaFact]
    public void AProfileWithoutAWritePathIsNotSaved()
    {
        var main = MainViewModel.Instance!;
        // Deleted first so the last check can only find a file this test wrote.
        File.Delete("new profile.xml");
        Profile.LoadDefault();
        Assert.False(main.CurrentProfile.HasWritePath());

        MainSettingsViewModel.Instance.AutoSaveProfile = true;
        try
        {
            Profile.Instance.SetRebind("spaceship_general", "v_exit", Rebind.Construct("kb1_u"));
            main.SaveProfileXmlCommand.Execute().Subscribe(); // the folder dialog gives none
            TestApp.WaitFor(() => true);
        }
        finally
        {
            MainSettingsViewModel.Instance.AutoSaveProfile = false;
        }

        // Neither the auto-save after the rebind nor the save command may give the default profile
        // a path or write a file.
        Assert.False(main.CurrentProfile.HasWritePath());
        Assert.False(File.Exists("new profile.xml"));
    }

    [AvaloniaFact]
    public void AChipTakesMapAndActionFromABindableActionAndShowsTheColourOfANewDevice()
    {
        KeyBindingsTests.Open("chip", """<actionmap name="spaceship_general"><action name="v_exit"><rebind input="kb1_u"/></action><action name="v_flightready"><rebind input="kb1_u"/></action></actionmap>""");
        var chip = new RebindControlViewModel(AvaloniaPlatform.Instance);
        chip.InitFromBindableAction(AvaloniaPlatform.Instance.Config.LocalizationService.GetBindableActionFromName("v_flightready", "spaceship_general"));
        chip.InitFromActionRebind(Rebind.Construct("kb1_u"));
        // Both v_exit and v_flightready are on kb1_u in the opened file, so the chip reports a
        // collision.
        Assert.Equal(("spaceship_general", "v_flightready", true), (chip.ActionMap, chip.Action, chip.HasCollision));

        var changed = new List<string?>();
        chip.PropertyChanged += (_, args) => changed.Add(args.PropertyName);
        chip.ActionRebind = Rebind.Construct("kb2_u");
        // kb2_u is a key of a second keyboard instance, and moving the chip to it must raise a
        // change of Color.
        Assert.Contains(nameof(chip.Color), changed);
        chip.Dispose();
    }
}
