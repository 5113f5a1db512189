/*
 * Interface kinds whose members share DeviceType's first five numeric values, but there is no All.
 */
using AlvoTro.Device;

namespace AlvoTro.SCXML
{
    public enum InterfaceType
    {
        Unknown,
        Keyboard,
        Mouse,
        Joystick,
        Gamepad
    }
}
