using Avalonia.Controls;

namespace GarviNex.Views;

/// <summary>
/// One row of the "Devices in profile" list on the Properties tab.
/// </summary>
public partial class ProfileDevices : UserControl
{
    public ProfileDevices()
    {
        InitializeComponent();
    }
}
