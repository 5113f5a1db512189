using Gamepad;
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace AlvoTro.Device.Linux
{
    /// <summary>
    /// Linux joystick read through the Gamepad library; button and axis events are forwarded as
    /// device input events.
    /// </summary>
    public class HidJoystick : HidDevice, IDevice
    {
        public string Name { get => name; }
        public Guid HardwareId { get => hardwareId; }
        public string ProductId { get => productId; }
        public string VendorId { get => vendorId; }
        public event DeviceInputEvent? InputReceived;
        public bool AutoDetected => true;
        public bool IsAlive => thread.IsAlive;
        public virtual DeviceType Type => DeviceType.Joystick;
        public HidJoystick(string name, string productId, string vendorId, string filename) : base(name, productId, vendorId, filename)
        {
            InputReceived += (object o, DeviceInputEventArgs a) =>
            {
                return;
            };
        }

        /// <summary>
        /// Controller events arrive on the library's callbacks; this loop only keeps the controller
        /// open until cancellation.
        /// </summary>
        protected override void runner(object obj)
        {
            if (obj == null || obj.GetType() != typeof(CancellationToken)) throw new Exception("Unable to manage devices without a cancellation token");
            CancellationToken token = (CancellationToken)obj;

            GamepadController controller;
            // A missing, unplugged or unreadable device file ends the thread; IsAlive then turns
            // false and the detector drops the device.
            try { controller = new GamepadController(deviceFilename); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return; }
            using (controller)
            {
                // Register button press event handler
                controller.ButtonChanged += (object? sender, ButtonEventArgs e) =>
                {
                    InputReceived?.Invoke(this, DeviceInputEventArgs.CreateButton(e.Button, e.Pressed, this));
                };

                // Register analog axis event handler
                controller.AxisChanged += (object? sender, AxisEventArgs e) =>
                {
                    // Gamepad axis numbers start with X at 0, DeviceInputAxis with Unknown at 0
                    // and X at 1.
                    DeviceInputAxis axis = (DeviceInputAxis)(e.Axis + 1);
                    // The device reports -32767..32767 with 0 at the centre; readers take the value
                    // as unsigned with the centre at 32768, so it is shifted by half the range.
                    InputReceived?.Invoke(this, DeviceInputEventArgs.CreateAxis(axis, unchecked((short)(e.Value + 32768)), this));
                };

                // Cancellation is noticed within about 50 ms, after which the using block closes
                // the controller.
                while (!token.IsCancellationRequested)
                {
                    // Recheck periodically
                    Thread.Sleep(50);
                }
            }
        }
    }
}
