/*
 * Carries the install folder chosen for a fresh installation.
 */
namespace GarviNex.Launcher.ViewModels;

public class StartInstallationEventArgs
{
    public string InstallFolder { get; private set; }

    public StartInstallationEventArgs(string installFolder)
    {
        InstallFolder = installFolder;
    }
}
