/*
 * Four hat-switch directions for POV input, with Unknown as the zero default.
 */
namespace AlvoTro.Device
{
    public enum DeviceInputPOVDirection
    {
        Unknown,
        Up, Right, Down, Left
    }
}
