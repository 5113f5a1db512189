/*
 * Code-behind for the install view; it only loads markup.
 */
using Avalonia.Controls;
using GarviNex.Launcher.ViewModels;

namespace GarviNex.Launcher.Views;

public partial class StartInstallView : UserControl
{
    public StartInstallView()
    {
        InitializeComponent();
    }
}
