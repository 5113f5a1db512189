/*
 * Carries what the device-loaded event reports: the loaded device image and the URI it came from.
 */
using System;

namespace AlvoTro.Device
{
    public class DeviceLoadedEventArgs : EventArgs
    {
        public DeviceImage DeviceImage
        {
            get; set;
        }
        public Uri Source
        {
            get; set;
        }
    }
}
