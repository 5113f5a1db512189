/*
 * Avalonia user control whose constructor loads its paired AXAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace GarviNex.Views;

public partial class NotificationGroupView : UserControl
{

    public NotificationGroupView()
    {
        InitializeComponent();
    }
}
