/*
 * Supplies the navigation data that the navigator and the navigation line read: a title fixed at
 * construction, an optional click action and a list of alternative items.
 */
using AlvoTro.Navigation;
using AlvoTro.Platform;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;

namespace GarviNex.ViewModels
{
    public abstract class NavigationViewModelBase: ViewModelBase , INavigationItem
    {
        public string NavTitle => _navTitle;
        public Action? NavClick => _navClick;
        /// <summary>
        /// Setting it writes the field that NavClick reads and raises the change for
        /// NavClickProperty.
        /// </summary>
        public Action? NavClickProperty { get => NavClick; set => this.RaiseAndSetIfChanged(ref _navClick, value); }
        public ObservableCollection<INavigationItem> NavAltItems => _navAltItems;

        protected Action? _navClick;
        protected string _navTitle = "Base";
        protected ObservableCollection<INavigationItem> _navAltItems = new ObservableCollection<INavigationItem>();

        public NavigationViewModelBase(IPlatform platform, string navigationTitle) : base(platform)
        {
            _navTitle = navigationTitle;
        }

        /// <summary>
        /// Empty hooks that subclasses may override.
        /// </summary>
        public virtual void Activated()
        {

        }

        public virtual void Leave()
        {

        }
    }
}
