/*
 * Delegate whose handlers receive a sender and RebindEventArgs.
 */
namespace GarviNex.ViewModels;

public delegate void RebindEventHandler(object sender, RebindEventArgs e);
