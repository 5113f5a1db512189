/*
 * Code-behind whose constructor loads the paired XAML layout for the bindings group.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GarviNex.ViewModels;
namespace GarviNex.Views;

public partial class BindingsGroup : View<BindingsGroupViewModel>
{
    public BindingsGroup()
    {
        InitializeComponent();
    }
}
