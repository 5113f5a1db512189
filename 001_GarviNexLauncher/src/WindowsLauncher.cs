using System.Diagnostics;
using GarviNex.Launcher.Models;
using GarviNex.Launcher.Repository;

namespace GarviNex.Launcher;

public class WindowsLauncher : Launcher
{
    public WindowsLauncher(Configuration configuration, IRepository repository) : base(configuration, repository)
    {
        // The launcher is installed beside GarviNex.
        if (string.IsNullOrWhiteSpace(configuration.InstallFolder))
            configuration.InstallFolder = AppContext.BaseDirectory;
    }

    protected override string AppFileName => "GarviNex.Shared.exe";

    /// <summary>An elevated cmd (after the UAC prompt) unpacks the .zip or .tar.gz with Windows' tar.</summary>
    protected override bool RunElevated(string package)
    {
        var process = Process.Start(new ProcessStartInfo("cmd", "/c mkdir \"" + Configuration.InstallFolder + "\" 2>nul & cd /d \"" + Configuration.InstallFolder + "\" && tar -xf \"" + package + "\"") { Verb = "runas", UseShellExecute = true })!;
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
