/*
 * Contract for an input device that raises InputReceived, exposes hardware and vendor identity, is
 * disposable, and can be compared for equality with other devices.
 */
using System;

namespace AlvoTro.Device
{
    public interface IDevice : IDisposable, IEquatable<IDevice>
    {
        event DeviceInputEvent InputReceived;
        string Name { get; }
        Guid HardwareId { get; }
        String ProductId { get; }
        String VendorId { get; }
        DeviceType Type { get; }
        void Monitor();
        void Cancel();
        int Instance { get; set; }
        bool AutoDetected { get; }
        bool IsAlive { get; }
    }
}
