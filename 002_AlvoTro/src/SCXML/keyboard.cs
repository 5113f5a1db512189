/*
 * Keyboard device type that adds nothing to Device except its own type.
 */
namespace AlvoTro.SCXML;

public class keyboard : Device
{
    public keyboard()
    {
    }
}
