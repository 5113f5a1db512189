/*
 * Input event that adds a free-text description of an input the program does not recognise.
 */
namespace AlvoTro.Device;

public class UnrecognizedDeviceInputEventArgs : DeviceInputEventArgs
{
    public string Description { get; set; } = string.Empty;
}
