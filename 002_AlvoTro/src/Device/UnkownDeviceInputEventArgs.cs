namespace AlvoTro.Device
{
    /// <summary>
    /// Handler for input coming from a device that is not recognised.
    /// </summary>
    public delegate void UnknownDeviceInputEventHandler(object sender, UnknownDeviceInputEventArgs e);
}
