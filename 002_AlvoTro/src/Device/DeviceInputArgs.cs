/*
 * Signature for device input events and the kinds of input, with Unknown as the zero default.
 */
using System.Net.NetworkInformation;

namespace AlvoTro.Device
{
    public delegate void DeviceInputEvent(object source, DeviceInputEventArgs args);

    public enum DeviceInputEventType
    {
        Unknown,
        Axis,
        Button,
        Rotation,
        POV
    }
}
