/*
 * Delegate signature for handlers receiving a sender and MainSettingsUpdatedEventArgs.
 */
namespace GarviNex.ViewModels;

public delegate void MainSettingsUpdatedEventHandler(object sender, MainSettingsUpdatedEventArgs args);
