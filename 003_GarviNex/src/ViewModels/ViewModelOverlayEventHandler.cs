/*
 * Generic delegate whose T is constrained to ViewModelOverlayData, so each handler gets args typed
 * for its overlay data.
 */
namespace GarviNex.ViewModels;

public delegate void ViewModelOverlayEventHandler<T>(object sender, ViewModelOverlayEventArgs<T> args) where T : ViewModelOverlayData;
