/*
 * Two layout choices, Default and Grid; Default is the zero value, so it applies when unset.
 */
namespace GarviNex.ViewModels;

public enum ActionGroupView {
    Default,
    Grid,
}
