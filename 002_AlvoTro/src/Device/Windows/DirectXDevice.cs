/*
 * Base for DirectInput devices. It takes the name and product GUID from the wrapped SharpDX
 * device, gives subclasses a way to raise InputReceived, and converts between DirectInput device
 * types and the program's own DeviceType.
 */
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;

namespace AlvoTro.Device.Windows
{
    public abstract class DirectXDevice : IDevice
    {

        public event DeviceInputEvent InputReceived;
        /// <summary>
        /// Both this and HardwareId read SharpDxDevice, so they throw whenever a subclass has no
        /// device to return.
        /// </summary>
        public string Name { get => SharpDxDevice.Information.InstanceName; }

        public Guid HardwareId { get => SharpDxDevice.Information.ProductGuid; }

        /// <summary>
        /// ProductId is the first four hex digits of the product GUID's string form. VendorId is
        /// the next four, still inside the GUID's first group.
        /// </summary>
        public string ProductId { get => HardwareId.ToString().Substring(0, 4); }

        public string VendorId { get => HardwareId.ToString().Substring(4, 4); }
        public abstract SharpDX.DirectInput.Device SharpDxDevice { get; }

        public bool AutoDetected => true;

        /// <summary>
        /// Not used in this device type
        /// </summary>
        public int Instance { get; set; } = 1;

        public abstract DeviceType Type { get; }

        public abstract bool IsAlive { get; }

        protected DirectXDevice() { }

        public abstract void Monitor();
        public abstract void Cancel();

        /// <summary>
        /// Raises InputReceived synchronously on the calling thread, which for the subclasses is
        /// their monitor thread. Nothing happens when there are no subscribers.
        /// </summary>
        protected void InvokeInputEvent(DeviceInputEventArgs args)
        {
            if (InputReceived != null)
            {
                InputReceived(this, args);
            }
        }
        public abstract bool Equals(IDevice? device);

        public abstract void Dispose();

        /// <summary>
        /// Any DirectInput type not listed, including FirstPerson, maps to Unknown.
        /// </summary>
        public static DeviceType DxDeviceTypeToDeviceType(SharpDX.DirectInput.DeviceType dxDeviceType)
        {
            switch (dxDeviceType)
            {
                case SharpDX.DirectInput.DeviceType.Joystick:
                    return DeviceType.Joystick;
                case SharpDX.DirectInput.DeviceType.Keyboard:
                    return DeviceType.Keyboard;
                case SharpDX.DirectInput.DeviceType.Mouse:
                    return DeviceType.Mouse;
                case SharpDX.DirectInput.DeviceType.Gamepad:
                    return DeviceType.Gamepad;
                default: 
                    return DeviceType.Unknown;
            }
        }

        /// <summary>
        /// Returns a list because one program type can cover several DirectInput types. Joystick
        /// yields both Joystick and FirstPerson. An unlisted type yields the generic Device class.
        /// </summary>
        public static List<SharpDX.DirectInput.DeviceType> DeviceTypeToDxDeviceType(DeviceType deviceType) 
        {
            List<SharpDX.DirectInput.DeviceType> devicetypes = new List<SharpDX.DirectInput.DeviceType>();
            switch (deviceType)
            {
                case DeviceType.Joystick:
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.Joystick);
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.FirstPerson);
                    break;
                case DeviceType.Keyboard:
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.Keyboard);
                    break;
                case DeviceType.Mouse:
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.Mouse);
                    break;
                case DeviceType.Gamepad:
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.Gamepad);
                    break;
                default:
                    devicetypes.Add(SharpDX.DirectInput.DeviceType.Device);
                    break;
            }
            return devicetypes;
        }

         
    }
}
