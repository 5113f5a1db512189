/*
 * Button event whose factory hides the base one with the same signature, so calling it through
 * this class returns a MouseInputEventArgs.
 */
namespace AlvoTro.Device;

public class MouseInputEventArgs : DeviceInputEventArgs
{
    public static new MouseInputEventArgs CreateButton(int button, bool pressed, IDevice source)
    {
        var args = new MouseInputEventArgs
        {
            DeviceType = source.Type,
            Type = DeviceInputEventType.Button,
            Button = button,
            Pressed = pressed,
            Source = source
        };
        return args;
    }
}
