/*
 * Axes a device input can report, with Unknown as the zero default.
 */
namespace AlvoTro.Device
{
    public enum DeviceInputAxis
    {
        Unknown,
        X, Y, Z,
        Slider,
        Rotation
    }
}
