/*
 * Delegate whose handlers receive a sender and a RequestViewChangeArgs argument.
 */
namespace GarviNex.ViewModels;

public delegate void MainViewChangedEventHandler(object sender, RequestViewChangeArgs args);
