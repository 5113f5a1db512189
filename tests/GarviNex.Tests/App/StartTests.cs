/*
 * Starts the headless app and checks that the main window is visible, the main view model is ready
 * and the binding workspace is the active view.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using GarviNex.ViewModels;

namespace GarviNex.Tests.App;

public class StartTests
{
    [AvaloniaFact]
    public void TheMainWindowOpensAndTheAppBecomesReady()
    {
        var window = TestApp.Start();

        Assert.True(window.IsVisible);
        Assert.True(MainViewModel.Instance!.Ready);
        Assert.IsType<BindingWorkspaceViewModel>(MainViewModel.Instance!.ActiveView);
    }
}
