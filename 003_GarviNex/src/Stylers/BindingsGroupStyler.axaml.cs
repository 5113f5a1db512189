/*
 * Gives a styling preview control fixed sample data: a bindings group view model with two actions,
 * each carrying the same keyboard and joystick rebinds, becomes its DataContext before the XAML
 * markup is loaded.
 */
#pragma warning disable CS8618, CS8764

using GarviNex.Platform;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using GarviNex.ViewModels;
using Action = AlvoTro.SCXML.Action;

namespace GarviNex.Stylers;

using Avalonia.Controls;

public partial class BindingsGroupStyler : UserControl
{
    public BindingsGroupStyler()
    {
        IPlatform platform = AvaloniaPlatform.Instance;
        var bindingsGroupStyler = new BindingsGroupViewModel(platform)
        {
            Name = "Bindings group"
        };

        // Each action is wrapped by FromAction with the same platform instance the group uses, and
        // the label passed first is separate from the action's own Name.
        bindingsGroupStyler.ActionMappingViewModels.Add(ActionMappingViewModel.FromAction(
            "First action",
            new Action
            {
                Name = "First action",
                Rebinds = [
                    Rebind.Construct("kb1_slash"),
                    Rebind.Construct("js2_button1")
                ]
            }, platform)
        );
        bindingsGroupStyler.ActionMappingViewModels.Add(ActionMappingViewModel.FromAction(
            "Second action",
            new Action
            {
                Name = "Second action",
                Rebinds = [
                    Rebind.Construct("kb1_slash"),
                    Rebind.Construct("js2_button1")
                ]
            }, platform)
        );
        // The group is fully populated before it becomes the DataContext, and the markup is loaded
        // only after that.
        DataContext = bindingsGroupStyler;
        InitializeComponent();
    }
}
