/*
 * Holds the profile list page view model in a settable property; the constructor only passes the
 * platform to the base.
 */
using System.Reactive;
using GarviNex.ViewModels;
using GarviNex.Repository.ViewModels;
using AlvoTro.Platform;

using ReactiveUI;

namespace GarviNex.Repository.ViewModels;

public class MainRepositoryViewModel : ViewModelBase
{
    public ControlProfileListPageViewModel ControlProfileListPageViewModel { get; set; }
    
    public MainRepositoryViewModel(IPlatform platform) : base(platform)
    {
    }
    
}
