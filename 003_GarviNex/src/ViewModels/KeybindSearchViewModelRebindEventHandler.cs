/*
 * Delegate whose handlers receive a sender and KeybindSearchViewModelRebindEventArgs.
 */
namespace GarviNex.ViewModels;

public delegate void KeybindSearchViewModelRebindEventHandler(object sender, KeybindSearchViewModelRebindEventArgs args);
