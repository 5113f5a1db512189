/*
 * Three filter modes; Nothing is the first member, so it is the enum's default value.
 */
namespace GarviNex.ViewModels;

public enum ActionFilter {
    Nothing,
    OnlyBound,
    OnlyUnbound,
}
