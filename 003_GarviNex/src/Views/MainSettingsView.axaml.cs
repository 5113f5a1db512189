/*
 * Event handler that reads the text of the sending TextBox and passes it to the view model's
 * SaveUsername, replacing null with an empty string.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class MainSettingsView : View<MainSettingsViewModel>
{
    public MainSettingsView()
    {
        InitializeComponent();
    }
    public void SaveUsername(object? sender, RoutedEventArgs args)
    {
        string username = "";
        // Any sender other than a TextBox saves an empty username.
        if (sender is TextBox box)
        {
            username = box.Text;
        }
        username = username ?? "";
        
        ViewModel!.SaveUsername(username);
    }
}
