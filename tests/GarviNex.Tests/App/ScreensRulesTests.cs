/*
 * Checks the rules under profile settings and the shared UI pieces: swapping and de-duplicating
 * device instances in a profile's device list, commands run from controls, chained confirm
 * dialogs, and the round trip of every writable setting through config.xml. The device tests load
 * a two-stick layout from ScreensTests and reload the default profile in finally, because the
 * app's current profile is shared across tests.
 */
using System.Reactive.Linq;
using AlvoTro.Config;
using AlvoTro.SCXML;
using Avalonia.Headless.XUnit;
using GarviNex.Platform;
using GarviNex.ViewModels;
using ReactiveUI;
using Xunit;

namespace GarviNex.Tests.App;

/// <summary>
/// The rules the Properties and Settings jobs and the screens' controls and dialogs rest on.
/// </summary>
public class ScreensRulesTests
{
    /// <summary>
    /// Each call writes a new GUID-named file, so loads never collide. It waits until the current
    /// profile writes to that path before returning the settings view model.
    /// </summary>
    static ProfileSettingsViewModel LoadTwoSticks()
    {
        TestApp.Start();
        var main = MainViewModel.Instance!;
        string path = ScreensTests.WriteLayout(Path.Join(TestApp.Home, "rules", Guid.NewGuid() + ".xml"), "rules", ScreensTests.TwoSticks);
        main.BindingWorkspace.LoadProfileXml(path);
        TestApp.WaitFor(() => main.CurrentProfile.WritePath == path);
        return main.BindingWorkspace.ProfilePanel.ProfileSettings;
    }

    /// <summary>
    /// One line per device row, "type instance product". A device without a product ends in a
    /// space, as in "mouse 1 ".
    /// </summary>
    static string[] Rows(ProfileSettingsViewModel settings) =>
        settings.ProfileDevicesViewModels.Select(row => $"{row.DeviceInstance.Type} {row.DeviceInstance.Instance} {row.DeviceInstance.Product}").ToArray();

    [AvaloniaFact]
    public void MovingAnInstanceSwapsItWithTheDeviceHoldingThatNumberWithinTheCount()
    {
        var settings = LoadTwoSticks();
        try
        {
            // Other Stick moves to number 1 and swaps with T.16000M, which held it.
            settings.ProfileDevicesViewModels.Single(row => row.DeviceInstance.Product == "Other Stick").PrevInstanceId.Execute().Subscribe();
            Assert.Equal(new[] { "keyboard 1 Keyboard", "joystick 1 Other Stick", "joystick 2 T.16000M", "mouse 1 " }, Rows(settings));
            var (first, last) = (settings.ProfileDevicesViewModels[1], settings.ProfileDevicesViewModels[2]);
            // With two joysticks, the first can only move down and the last only up.
            Assert.Equal((false, true, true, false), (first.MoveUpVisibility, first.MoveDownVisibility, last.MoveUpVisibility, last.MoveDownVisibility));

            // Asking for a number past the count of two leaves the last joystick at 2.
            last.NextInstanceId.Execute().Subscribe();
            Assert.Equal("joystick 2 T.16000M", Rows(settings)[2]);
        }
        finally
        {
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public void NoProfileLeavesTheDeviceListEmpty()
    {
        var settings = LoadTwoSticks();
        try
        {
            // A null profile empties the rows instead of failing.
            settings.CurrentProfile = null!;
            Assert.Empty(settings.ProfileDevicesViewModels);
        }
        finally
        {
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public void ADeviceAddedTwiceOrAlreadyInTheProfileIsListedOnce()
    {
        var settings = LoadTwoSticks();
        try
        {
            foreach (var detected in settings.DetectedDevicesViewModels.ToList())
            {
                // Added twice, yet each device must appear once and its entry must turn disabled.
                detected.AddToProfile.Execute().Subscribe();
                detected.AddToProfile.Execute().Subscribe();
                Assert.False(detected.Enabled);
            }
            // Only the mouse not yet in the profile is added, as mouse 2. Devices already present
            // stay listed once.
            Assert.Equal(new[] { "joystick 1 T.16000M", "joystick 2 Other Stick", "keyboard 1 Keyboard", "mouse 1 ", "mouse 2 Mouse" }, Rows(settings));
        }
        finally
        {
            Profile.LoadDefault();
        }
    }

    [AvaloniaFact]
    public void ControlsRunTheirCommandsAndViewsReadTheirViewModel()
    {
        TestApp.Start();
        object? parameter = "none";
        // A command run without a parameter passes null to its action, overwriting the "none"
        // marker.
        new GarviNex.Command(given => parameter = given).Execute(null); // bound without a command parameter
        Assert.Null(parameter);

        bool pressed = false;
        var button = IconButtonViewModel.Create("double-left-icon.png", ReactiveCommand.Create(() => { pressed = true; }), AvaloniaPlatform.Instance);
        // Null event args are enough for the press to run the command.
        button.PointerPressed(button, null!);
        Assert.True(pressed);

        Assert.NotNull(new GarviNex.Views.IconButton { DataContext = "not a view model" }.ViewModel);
        Assert.NotNull(BindingWorkspaceViewModel.None); // the placeholder is built without a platform
    }

    [AvaloniaFact]
    public void AConfirmCallbackCanOpenTheNextDialog()
    {
        var dialog = new ConfirmDialogViewModel(AvaloniaPlatform.Instance);
        bool undone = false;
        // The first confirm's callback opens the second dialog. The dialog must stay visible with
        // the new message instead of closing after that callback.
        dialog.Show("Delete the profile?", () => dialog.Show("Deleted. Undo?", () => undone = true));
        dialog.ConfirmCommand!.Execute().Subscribe();
        Assert.Equal((true, "Deleted. Undo?"), (dialog.IsVisible, dialog.Message));

        dialog.ConfirmCommand!.Execute().Subscribe();
        Assert.True(undone && !dialog.IsVisible);
    }

    [AvaloniaFact]
    public void EverySettingIsReadBackFromConfigXml()
    {
        // Each writable setting gets a non-default value: a real folder, a version string, a
        // flipped bool, 42, a "set <name>" string, or a new Guid for any other type.
        string path = Path.Join(TestApp.Home, "rules", "config.xml");
        var config = new Config();
        var settings = typeof(ConfigSetting).GetProperties().Where(setting => setting.CanWrite).ToList();
        foreach (var setting in settings)
        {
            object value = setting.Name switch
            {
                nameof(ConfigSetting.StarCitizenFolder) => Directory.CreateDirectory(Path.Join(TestApp.Home, "rules", "game")).FullName,
                nameof(ConfigSetting.StarCitizenVersion) => "4.0.0-eptu",
                _ when setting.PropertyType == typeof(string) => "set " + setting.Name,
                _ when setting.PropertyType == typeof(bool) => !(bool)setting.GetValue(config.Settings)!,
                _ when setting.PropertyType == typeof(int) => 42,
                _ => Guid.NewGuid(),
            };
            setting.SetValue(config.Settings, value);
        }

        // Written, then read back by a fresh Config. Every writable property must compare equal to
        // the value set.
        config.WriteConfigXml(path, true);
        var read = new Config().LoadFile(path).Settings;

        Assert.All(settings, setting => Assert.Equal(setting.GetValue(config.Settings), setting.GetValue(read)));
    }
}
