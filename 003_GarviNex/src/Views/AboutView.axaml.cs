/*
 * Avalonia user control whose constructor only loads its layout from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace GarviNex.Views;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
