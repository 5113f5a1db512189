/*
 * Hosts the profile panel's tabs (bindings, control profile list, settings and a debug tab) and
 * keeps the platform navigator's breadcrumb trail in step with the selected tab. Setting
 * CurrentProfile hands the profile to the bindings and settings view models and returns to tab 0
 * when the profile changes. Each TabIndex assignment trims the navigator to its first item and
 * then pushes the crumbs for the new tab.
 */
using GarviNex.Repository.ViewModels;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System.Collections.Generic;
using System.IO;

using AlvoTro.Navigation;

namespace GarviNex.ViewModels
{
    public class ProfilePanelViewModel : ViewModelBase
    {
        public string TEXT_TAB_DEBUG { get { return "Debug"; } }
        private ProfileSettingsViewModel profileSettingsViewModel;
        public ProfileSettingsViewModel ProfileSettings
        {
            get => profileSettingsViewModel; 
            set => this.RaiseAndSetIfChanged(ref profileSettingsViewModel, value);
        }


        private ProfileBindingsViewModel profileBindingsViewModel;
        public ProfileBindingsViewModel ProfileBindings 
        { 
            get => profileBindingsViewModel; 
            set => this.RaiseAndSetIfChanged(ref profileBindingsViewModel, value);
        }

        private Profile _currentProfile = new Profile();
        public Profile CurrentProfile
        {
            get => _currentProfile;
            set
            {
                var switched = value != _currentProfile;
                this.RaiseAndSetIfChanged(ref _currentProfile, value);
                // Both child view models are created in the constructor, so they exist before any
                // assignment here.
                ProfileBindings.CurrentProfile = value;
                ProfileSettings.CurrentProfile = value;
                // Switching profiles resets to the first tab (a change of the same profile keeps
                // the tab), which also rebuilds the breadcrumb trail.
                TabIndex = switched ? 0 : TabIndex;
            }
        }

        
        private  ControlProfileListPageViewModel _controlProfileListPage;
        public ControlProfileListPageViewModel ControlProfileListPage { get => _controlProfileListPage; }


        private List<INavigationItem> _navTabs = new List<INavigationItem>();

        public ProfilePanelViewModel(IPlatform platform) : base(platform)
        {

            profileSettingsViewModel = new(platform);
            // Clicking the settings crumb sends that view back to its Devices page, and the
            // control profile list crumb likewise returns to its Local page.
            profileSettingsViewModel.NavClickProperty = () => 
            {
                profileSettingsViewModel.CurrentPage = ProfileSettingsViewModel.ProfileSettingsPage.Devices;
            };

            profileBindingsViewModel = new(platform);

            _controlProfileListPage = new(platform);
            _controlProfileListPage.NavClickProperty = () =>
            {
                _controlProfileListPage.CurrentPage = ControlProfileListPageViewModel.ControlProfilePage.Local;
            };

            // This order fixes the tab indices as 0 bindings, 1 control profile list, 2 settings
            // and 3 debug, so TabIndex must stay within 0 to 3.
            _navTabs.AddRange(new List<INavigationItem> { profileBindingsViewModel, _controlProfileListPage, profileSettingsViewModel, new SimpleNavigationItem(TEXT_TAB_DEBUG) });
            
        }

        private int _tabIndex;
        public int TabIndex
        {
            get => _tabIndex; 
            set
            {
                // This runs on every assignment, even of the same index, so the trail is rebuilt
                // from the navigator's root rather than stacked on the previous tab's crumbs.
                while (_platform.Navigator.ItemCount > 1) 
                { 
                    _platform.Navigator.Pop();
                }
                this.RaiseAndSetIfChanged(ref _tabIndex, value);


                // Only the bindings and settings tabs get a profile file name crumb ahead of the
                // tab crumb, when the profile has a file.
                bool isInitialTab = _navTabs[_tabIndex] == profileSettingsViewModel || _navTabs[_tabIndex] == profileBindingsViewModel ? true : false;

                // The file name comes from MainViewModel.Instance's profile, not from
                // CurrentProfile here. For example, with a write path ending in "a.xml" on tab 2,
                // the trail becomes root, a.xml, settings, and clicking a.xml selects tab 0.
                if (MainViewModel.Instance?.CurrentProfile != null && MainViewModel.Instance.CurrentProfile.HasWritePath() && isInitialTab) 
                { 
                
                    _platform.Navigator.Push(new SimpleNavigationItem(Path.GetFileName(MainViewModel.Instance.CurrentProfile.WritePath), () =>
                    {
                        TabIndex = 0;
                    }));

                }

                _platform.Navigator.Push(_navTabs[_tabIndex]);
            }
        }


    }
}
