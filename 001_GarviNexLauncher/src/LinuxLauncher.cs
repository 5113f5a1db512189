/*
 * Linux variant of the launcher: the app's executable has no extension, and an elevated install
 * unpacks the .tar.gz as root through pkexec.
 */
using System.Diagnostics;
using GarviNex.Launcher.Models;
using GarviNex.Launcher.Repository;

namespace GarviNex.Launcher;

public class LinuxLauncher : Launcher
{
    public LinuxLauncher(Configuration configuration, IRepository repository) : base(configuration, repository)
    {
    }

    protected override string AppFileName => "GarviNex.Shared";

    /// <summary>pkexec asks for the password, then unpacks the .tar.gz as root.</summary>
    protected override bool RunElevated(string package)
    {
        // The folder and package are passed to sh as $0 and $1 instead of being spliced into the
        // script, so spaces or quotes in paths cannot change the command. Only exit code 0 counts
        // as success.
        var process = Process.Start("pkexec", new[] { "sh", "-c", "mkdir -p \"$0\" && tar -xzf \"$1\" -C \"$0\"", Configuration.InstallFolder, package });
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
