namespace AlvoTro.Device
{
    /// <summary>
    /// Handler for events about device input listening.
    /// </summary>
    public delegate void DeviceInputListeningEventHandler(object sender, DeviceInputListeningEventArgs e);
}
