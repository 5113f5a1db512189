/*
 * Code-behind of a user control that only loads its XAML layout.
 */
using Avalonia.Controls;

namespace GarviNex.Launcher.Views;

public partial class InstallView : UserControl
{
    public InstallView()
    {
        InitializeComponent();
    }
}
