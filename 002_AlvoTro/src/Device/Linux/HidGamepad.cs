/*
 * Reuses the joystick reader unchanged and only reports its type as Gamepad; the handler attached
 * in the constructor does nothing.
 */
using System;

namespace AlvoTro.Device.Linux
{
    public class HidGamepad : HidJoystick
    {
        public override DeviceType Type => DeviceType.Gamepad;
        public HidGamepad(string name, string productId, string vendorId, string filename) : base(name, productId, vendorId, filename)
        {
            InputReceived += (object o, DeviceInputEventArgs a) =>
      {
          return;
      };
        }
    }
}
