/*
 * Avalonia user control whose layout comes from its markup.
 */
using Avalonia.Controls;

namespace GarviNex.Repository.Views;

public partial class MainRepositoryView : UserControl
{
    public MainRepositoryView()
    {
        // Loads the XAML-defined child controls.
        this.InitializeComponent();
    }
}
