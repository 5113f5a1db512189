/*
 * Five search kinds; Unknown is first, so an unset value reads as Unknown.
 */
namespace GarviNex.ViewModels;

public enum KeybindSearchType {
    Unknown,
    Action,
    Vehicle,
    Function,
    Button
}
