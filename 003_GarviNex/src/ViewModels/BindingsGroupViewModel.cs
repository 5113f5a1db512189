/*
 * Holds one named group of action mapping view models for display, along with expand and
 * visibility flags and the current profile. Each settable property stores its value and raises a
 * change notification through ReactiveUI. GroupName is derived: it prefers the bindable group's
 * title and falls back to Name.
 */
using AlvoTro.Config;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace GarviNex.ViewModels
{
    public class BindingsGroupViewModel : ViewModelBase
    {
        private string name = "";
        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        private ObservableCollection<ActionMappingViewModel> actionMappingViewModels = new ObservableCollection<ActionMappingViewModel>();
        public ObservableCollection<ActionMappingViewModel> ActionMappingViewModels
        {
            get { return actionMappingViewModels; }
            set { this.RaiseAndSetIfChanged(ref actionMappingViewModels, value); }
        }

        private BindableGroup bindableGroup = BindableGroup.None;
        public BindableGroup BindableGroup
        {
            get { return bindableGroup; }
            // GroupName depends on BindableGroup, so it is notified here as well.
            set { this.RaiseAndSetIfChanged(ref bindableGroup, value); this.RaisePropertyChanged(nameof(GroupName)); }
        }

        private bool expanded = true;
        public bool Expanded
        {
            get { return expanded; }
            set { this.RaiseAndSetIfChanged(ref expanded, value); }
        }

        /// <summary>
        /// For example, a bindable group with an empty title returns Name, and a non-empty title is
        /// returned in preference to Name.
        /// </summary>
        public string GroupName
        {
            get
            {
                if (BindableGroup != null && !string.IsNullOrEmpty(BindableGroup.Title))
                    return BindableGroup.Title;
                return name;
            }
        }

        private bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set { this.RaiseAndSetIfChanged(ref visible, value); }
        }

        /// <summary>
        /// CurrentProfile only stores the value and raises a notification, with no rebuilding of
        /// mappings.
        /// </summary>
        private Profile _currentProfile;
        public Profile CurrentProfile
        {
            get { return this._currentProfile; }
            set { this.RaiseAndSetIfChanged(ref this._currentProfile, value); }
        }

        public BindingsGroupViewModel(IPlatform platform) : base(platform)
        {
        }
    }
}
