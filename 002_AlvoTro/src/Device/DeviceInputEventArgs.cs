/*
 * Event payload describing a single input from a device: its kind (button, POV, axis or rotation),
 * the device type copied from the source, and the field that fits that kind. Each factory fills
 * only the members for its kind and leaves the rest at their defaults. Source has a protected
 * setter, so outside code gets a source only through these factories or a subclass.
 */
namespace AlvoTro.Device;

public class DeviceInputEventArgs : EventArgs
{
    public DeviceInputEventType Type;
    public DeviceType DeviceType;
    public int Button { get; set; }
    public IDevice Source { get; protected set; }
    public bool Pressed { get; set; }
    public DeviceInputAxis Axis { get; set; }
    public DeviceInputPOVDirection Direction { get; set; }
    /// <summary>
    /// Signed 16-bit; consumers such as DeviceInput and the listener reinterpret it as ushort
    /// before comparing it to axis thresholds.
    /// </summary>
    public short Value { get; set; }

    public static DeviceInputEventArgs CreateButton(int button, bool pressed, IDevice source)
    {
        var args = new DeviceInputEventArgs
        {
            DeviceType = source.Type,
            Type = DeviceInputEventType.Button,
            Button = button,
            Pressed = pressed,
            Source = source
        };

        return args;
    }
    public static DeviceInputEventArgs CreatePOV(DeviceInputPOVDirection dir, bool pressed, IDevice source)
    {
        var args = new DeviceInputEventArgs
        {
            DeviceType = source.Type,
            Type = DeviceInputEventType.POV,
            Direction = dir,
            Pressed = pressed,
            Source = source
        };
        return args;
    }
    public static DeviceInputEventArgs CreateAxis(DeviceInputAxis axis, short value, IDevice source)
    {
        var args = new DeviceInputEventArgs
        {
            DeviceType = source.Type,
            Type = DeviceInputEventType.Axis,
            Axis = axis,
            Value = value,
            Source = source
        };
        return args;
    }
    /// <summary>
    /// Identical to CreateAxis except for Type; the listener and DeviceInput treat Axis and
    /// Rotation the same way.
    /// </summary>
    public static DeviceInputEventArgs CreateRotation(DeviceInputAxis axis, short value, IDevice source)
    {
        var args = new DeviceInputEventArgs
        {
            DeviceType = source.Type,
            Type = DeviceInputEventType.Rotation,
            Axis = axis,
            Value = value,
            Source = source
        };
        return args;
    }
}
