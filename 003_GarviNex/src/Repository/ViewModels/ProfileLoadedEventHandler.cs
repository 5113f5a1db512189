/*
 * Delegate type whose handlers receive only a sender and plain EventArgs.
 */
namespace GarviNex.Repository.ViewModels;

public delegate void ProfileLoadedEventHandler(object sender, System.EventArgs args);
