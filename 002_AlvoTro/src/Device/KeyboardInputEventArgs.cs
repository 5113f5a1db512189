/*
 * Button event that also carries the modifier key codes held at the time; its factory fills the
 * same fields as the base button factory plus Modifiers.
 */
namespace AlvoTro.Device;

public class KeyboardInputEventArgs : DeviceInputEventArgs
{
    /// <summary>
    /// The protected setter limits assignment to this factory and subclasses.
    /// </summary>
    public int[] Modifiers { get; protected set; } = [];

    public static KeyboardInputEventArgs CreateButton(int button, bool pressed, IDevice source, int[] modifierButtons)
    {
        var args = new KeyboardInputEventArgs
        {
            DeviceType = source.Type, 
            Type = DeviceInputEventType.Button, 
            Button = button, 
            Pressed = pressed, 
            Source = source,
            Modifiers = modifierButtons
        };
        return args;
    }
}
