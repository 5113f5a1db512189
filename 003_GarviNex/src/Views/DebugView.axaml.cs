/*
 * Code-behind of the debug view; it only loads its markup.
 */
using Avalonia.Controls;

namespace GarviNex.Views;

public partial class DebugView : UserControl
{
    public DebugView()
    {
        InitializeComponent();
    }
}
