/*
 * Device categories, with All as an extra member beyond the four concrete kinds.
 */
using System.Runtime.CompilerServices;

namespace AlvoTro.Device
{
    public enum DeviceType
    {
        Unknown,
        Keyboard,
        Mouse,
        Joystick,
        Gamepad,
        All
    }
}
