/*
 * Code-behind whose constructor loads the paired XAML markup, typed to its view model through the
 * generic base.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;

namespace GarviNex.Views;

public partial class BindingWorkspaceView : View<BindingWorkspaceViewModel>
{
    public BindingWorkspaceView()
    {
         
        InitializeComponent();
    }
}
