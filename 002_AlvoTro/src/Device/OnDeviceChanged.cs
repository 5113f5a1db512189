/*
 * Device event signatures. The first two take the same arguments but are distinct delegate types,
 * so neither can be assigned to the other.
 */
namespace AlvoTro.Device
{
    public delegate void OnDeviceChanged(object sender, DeviceChangedEventArgs args);
    public delegate void OnDeviceChangedEventArgsEventHandler(object sender, DeviceChangedEventArgs args);
    public delegate void OnDeviceDetectedEventArgsEventHandler(object sender, DeviceDetectedEventArgs args);
    public delegate void OnDeviceLoadedEventHandler(object sender, DeviceLoadedEventArgs args);
}
