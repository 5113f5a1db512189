using Avalonia.Controls;

namespace GarviNex.Views;

/// <summary>
/// One row of the "Detected devices" list on the Properties tab.
/// </summary>
public partial class ProfileDetectedDevice : UserControl
{
    public ProfileDetectedDevice()
    {
        InitializeComponent();
    }
}
