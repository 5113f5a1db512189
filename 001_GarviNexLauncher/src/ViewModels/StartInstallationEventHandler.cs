/*
 * Delegate signature for handlers receiving StartInstallationEventArgs from a sender.
 */
namespace GarviNex.Launcher.ViewModels;

public delegate void StartInstallationEventHandler(object sender, StartInstallationEventArgs args);
