/*
 * Builds the profile settings view's controls and commits the entered profile name through its
 * view model when focus is lost.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GarviNex.ViewModels;

namespace GarviNex.Views
{
    public partial class ProfileSettings : View<ProfileSettingsViewModel>
    {
        public ProfileSettings()
        {
            InitializeComponent();
        }
        
        private void ProfileName_LostFocus(object? sender, RoutedEventArgs e)
        {
            ViewModel.CommitNameToProfile();
        }
    }
}
