/*
 * Joystick device type; the second constructor also stores a given instance number.
 */
namespace AlvoTro.SCXML;

public class joystick : Device
{
    public joystick()
    {
    }

    public joystick(int instance)
    {
        this.instance = instance;
    }
}
