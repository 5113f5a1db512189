/*
 * Avalonia view paired with the navigation line view model; it only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace GarviNex.Views;

public partial class NavigationLineView : View<ViewModels.NavigationLineViewModel>
{
    public NavigationLineView()
    {
        InitializeComponent();
    }
}
