using AlvoTro.Keybinding;
using AlvoTro.SCXML;
using Avalonia.Headless.XUnit;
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

        Assert.Equal(new[] { "v_exit", "v_flightready" }, collisions.Select(action => action.Name).Order());
    }

    [AvaloniaFact]
    public void RemovingARebindRestoresTheDefault()
    {
        KeyBindingsTests.Open("rules", """<actionmap name="spaceship_general"><action name="v_flightready"><rebind input="kb1_k"/></action></actionmap>""");

        Profile.Instance.RemoveRebind("spaceship_general", "v_flightready", Rebind.Construct("kb1_k"));

        var keyboard = Module.ProfileManager.GetRebinds("spaceship_general", "v_flightready").Single(rebind => rebind.Type == InterfaceType.Keyboard);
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
    public void AProfileWithoutAWritePathIsNotSaved()
    {
        var main = MainViewModel.Instance!;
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
        Assert.Equal(("spaceship_general", "v_flightready", true), (chip.ActionMap, chip.Action, chip.HasCollision));

        var changed = new List<string?>();
        chip.PropertyChanged += (_, args) => changed.Add(args.PropertyName);
        chip.ActionRebind = Rebind.Construct("kb2_u");
        Assert.Contains(nameof(chip.Color), changed);
        chip.Dispose();
    }
}
