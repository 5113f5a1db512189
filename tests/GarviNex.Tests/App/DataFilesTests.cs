/*
 * Loads the shipped defaults and labels into the running app's Key Bindings view and follows them
 * across version changes, then reads one label file alone and checks its handle is let go.
 */
using Avalonia.Headless.XUnit;
using GarviNex.ViewModels;
using Xunit;

namespace GarviNex.Tests.App;

public class DataFilesTests
{
    [AvaloniaFact]
    public void TheShippedDefaultsAndLabelsLoadAndFollowTheVersionSetting()
    {
        TestApp.Start();
        var main = MainViewModel.Instance!;
        // The shipped defaults again, had library tests read others since the app started.
        main.BindingWorkspace.LoadProfile();
        AlvoTro.SCXML.Profile.LoadDefault();
        var bindings = main.BindingWorkspace.ProfilePanel.ProfileBindings;
        bool quantumModeIsBound() => bindings.BindingsGroupViewModels
            .SelectMany(group => group.ActionMappingViewModels).Any(action => action.Action == "v_toggle_quantum_mode" && action.RebindControlViewModels.Count > 0);

        TestApp.WaitFor(() => bindings.BindingsGroupViewModels.Count > 0);
        Assert.Contains(bindings.BindingsGroupViewModels, group => group.GroupName == "Vehicles - Seats and General");
        TestApp.WaitFor(quantumModeIsBound);

        // Quantum Travel Mode has a binding in the 4.5.0 defaults and none in 4.4.0, so switching
        // back and forth must drop it and bring it back; each check waits for the view to follow
        // the setting.
        main.MainSettingsViewModel.SelectedVersion = "4.4.0";
        TestApp.WaitFor(() => !quantumModeIsBound());

        main.MainSettingsViewModel.SelectedVersion = "4.5.0";
        TestApp.WaitFor(quantumModeIsBound);
    }

    [Fact]
    public void ALabelFileLoadsAndIsNotKeptOpen()
    {
        string path = Path.Join(Directory.CreateTempSubdirectory("garvinex-labels-").FullName, "labels.xml");
        File.WriteAllText(path, """<Labels><BindableGroups><Group Name="player"><Action Name="jump">Jump</Action></Group></BindableGroups></Labels>""");

        Assert.Equal("Jump", AlvoTro.Config.LocalizationService.LoadFile(path).ActionTitle("jump"));
        // Opening with FileShare.None throws while any handle to the file remains, so this line
        // fails if LoadFile left it open.
        File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }
}
