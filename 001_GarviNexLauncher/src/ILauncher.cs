/*
 * Defines the launcher contract for querying, installing and launching QUAREBEXVersion releases,
 * plus a delegate for installation-update events.
 */
using System.Collections.Generic;

namespace GarviNex.Launcher;

/// <summary>
/// Two-way choice between the launcher itself and an installation.
/// </summary>
public enum LauncherOrInstall { Launcher, Install }

public delegate void InstallationUpdateEventHandler(object sender, InstallationUpdateEventArgs args);

public interface ILauncher {
    public IEnumerable<QUAREBEXVersion> GetVersions();
    public bool IsNewestVersion();
    public QUAREBEXVersion GetNewestVersion();
    public void InstallVersion(QUAREBEXVersion v);
    public void Launch();
    public void StartElevatedInstallation(QUAREBEXVersion v);
}
