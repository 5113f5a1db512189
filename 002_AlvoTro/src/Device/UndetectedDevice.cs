/*
 * Stands in for a device that is not present. It reports the device type and instance number it
 * was created with and a fixed hardware GUID. It never raises input and treats monitoring and
 * disposal as no-ops.
 */
using System;

namespace AlvoTro.Device
{
    public class UndetectedDevice : IDevice
    {
        private DeviceType type;

        public string Name { get => "Undetected device"; }

        /// <summary>
        /// Fixed for every instance. Equals therefore treats all undetected devices as equal,
        /// whatever their type or instance number.
        /// </summary>
        public Guid HardwareId { get => Guid.Parse("d93f2743-e508-4708-9077-bb5aa5bac080"); }

        /// <summary>
        /// Takes the four hex digits after the first hyphen of the GUID's string form. VendorId
        /// takes the group after the second hyphen.
        /// </summary>
        public string ProductId { get => HardwareId.ToString().Substring(9, 4); }

        public string VendorId { get => HardwareId.ToString().Substring(14, 4); }

        public DeviceType Type
        {
            get => type;

        }

        public int Instance { get; set; }

        public bool AutoDetected { get => false; }

        public bool IsAlive => true;

        public event DeviceInputEvent InputReceived;

        public void Dispose()
        {
        }

        public bool Equals(IDevice? other)
        {
            return other != null && HardwareId == other.HardwareId;
        }

        public void Monitor()
        {
        }
        public void Cancel()
        {
        }
        /// <summary>
        /// The only way to set the type, since Type has no setter.
        /// </summary>
        public static UndetectedDevice Create(DeviceType type, int instanceNumber) 
        {
            return new UndetectedDevice { type=type, Instance=instanceNumber };
        }
    }
}
