/*
 * Delegate signature for handlers receiving ConfirmUpdateEventArgs from a sender.
 */
namespace GarviNex.Launcher.ViewModels;

public delegate void ConfirmUpdateEventHandler(object sender, ConfirmUpdateEventArgs args);
