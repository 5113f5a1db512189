namespace AlvoTro.SCXML
{
    /// <summary>
    /// Base of the joystick, keyboard and mouse entries of a layout's <devices> list.
    /// </summary>
    public class Device { public int instance; }
}
