/*
 * Base of every view model; ViewLocator matches only its subclasses.
 */
using ReactiveUI;

namespace GarviNex.Launcher.ViewModels;

public class ViewModelBase : ReactiveObject
{
}
