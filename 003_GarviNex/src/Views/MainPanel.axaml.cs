/*
 * Avalonia view that loads its markup-defined controls, then makes a new MainPanelViewModel built
 * from platform its data context.
 */
using Avalonia.Controls;
using GarviNex.ViewModels;
using MainPanelViewModel = GarviNex.ViewModels.MainPanelViewModel;

namespace GarviNex.Views;

public partial class MainPanel : View<MainPanelViewModel>
{
    

    public MainPanel()
    {
        this.InitializeComponent();
        
        DataContext = new MainPanelViewModel(platform);
    }
}
