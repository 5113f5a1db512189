/*
 * Monitors a DirectInput joystick on a background thread, the same way as the gamepad wrapper but
 * without modifiers. Every button, axis, rotation, slider and hat change is raised through
 * InvokeInputEvent. Slider and hat events also carry their number in Button. Monitor starts the 60
 * ms polling loop with a fresh cancellation token. Cancel stops it and waits. Dispose releases the
 * device under the same lock the loop polls with.
 */
using SharpDX.DirectInput;
using System;
using System.Linq;
using System.Threading;

namespace AlvoTro.Device.Windows
{
    class DxJoystick : DirectXDevice 
    {
        private Joystick? joystick;
        public Thread? thread;
        private readonly object lockObject = new object();
        public override SharpDX.DirectInput.Device SharpDxDevice
        {
            get
            {
                return joystick ?? throw new Exception("Missing joystick device");
            }
        }

        public override DeviceType Type => DeviceType.Joystick;

        /// <summary>
        /// Stays false until Monitor runs, since the constructor's thread is never started.
        /// </summary>
        public override bool IsAlive { get => thread.IsAlive; }

        private CancellationTokenSource source = new CancellationTokenSource();

        public DxJoystick(SharpDX.DirectInput.DirectInput input, Guid deviceGuid)
        {
            joystick = new Joystick(input, deviceGuid);
            // The buffer size is set before Acquire because DirectInput accepts it only while the
            // device is unacquired.
            joystick.Properties.BufferSize = 128;
            joystick.Acquire();

            // The empty thread lets Cancel and IsAlive work before Monitor is first called.
            thread = new Thread(() =>
            {
            });
        }

        /// <summary>
        /// The argument must be a boxed CancellationToken, which Monitor passes. The token is
        /// checked only before each sleep, so one more poll can follow a cancel.
        /// </summary>
        private void runner(object? obj)
        {
            if (obj == null || obj.GetType() != typeof(CancellationToken))
            {
                throw new Exception("Unable to manage devices without a cancellation token");
            }
            CancellationToken token = (CancellationToken)obj;
            while (!token.IsCancellationRequested)
            {
                Thread.Sleep(60);
                try
                {
                    JoystickUpdate[]? updates = null;
                    // Poll and read under the lock so Dispose cannot release the joystick between
                    // them. The continue skips a pass when there is no device or no data.
                    lock (lockObject)
                    {
                        joystick?.Poll();
                        updates = joystick?.GetBufferedData();
                        if (updates == null) { continue; }
                    }
                
                    foreach (JoystickUpdate update in updates)
                    {
                        bool handled = false;
                        DeviceInputEventArgs? eventArgs = null;
                        switch (update.Offset)
                        {
                            case JoystickOffset.X:
                            case JoystickOffset.Y:
                            case JoystickOffset.Z:
                                eventArgs = DeviceInputEventArgs.CreateAxis(Enum.Parse<DeviceInputAxis>(update.Offset.ToString()), (short)update.Value, this);
                                InvokeInputEvent(eventArgs);
                                handled = true;
                                break;
                            case JoystickOffset.RotationX:
                            case JoystickOffset.RotationY:
                            case JoystickOffset.RotationZ:
                                // The last character of RotationX, RotationY or RotationZ names
                                // the axis.
                                eventArgs = DeviceInputEventArgs.CreateRotation(Enum.Parse<DeviceInputAxis>(update.Offset.ToString().Last().ToString()), (short)update.Value, this);
                                InvokeInputEvent(eventArgs);
                                handled = true;
                                break;
                        }

                        if (!handled)
                        {
                            // Offsets not handled above are classified by their lower-case enum
                            // name, such as "buttons3" or "sliders0".
                            string updateOffset = update.Offset.ToString().ToLower();
                            if (updateOffset.Contains("button"))
                            {
                                // A button's value is non-zero while it is held and zero once it
                                // is released.
                                eventArgs = DeviceInputEventArgs.CreateButton(Helper.DxButtonToHardwareButton(updateOffset), update.Value != 0, this);
                                InvokeInputEvent(eventArgs);
                            }
                            else if (updateOffset == "x" || updateOffset == "y" || updateOffset == "z")
                            {
                                eventArgs = DeviceInputEventArgs.CreateAxis(Enum.Parse<DeviceInputAxis>(update.Offset.ToString()), (short)update.Value, this);
                                InvokeInputEvent(eventArgs);
                            }
                            else if (updateOffset.Contains("sliders"))
                            {
                                eventArgs = DeviceInputEventArgs.CreateAxis(DeviceInputAxis.Slider, (short)update.Value, this);
                                int button = -1;
                                // "sliders1" gives slider 1, which InputStroke names "slider2".
                                // TryParse writes 0 when the suffix is not a number.
                                int.TryParse(updateOffset.Substring("sliders".Length), out button);
                                eventArgs.Button = button;
                                InvokeInputEvent(eventArgs);
                            }
                            else if (updateOffset.Contains("pointofviewcontroller"))
                            {
                                // POV values are in hundredths of a degree, so 27000 means 270°
                                // (left). Diagonals produce no event. A centred hat (-1) is
                                // reported as a release, with no direction.
                                if (update.Value == -1)
                                {
                                    eventArgs = DeviceInputEventArgs.CreatePOV(DeviceInputPOVDirection.Unknown, false, this);
                                }
                                else if (update.Value == 0)
                                {
                                    eventArgs = DeviceInputEventArgs.CreatePOV(DeviceInputPOVDirection.Up, true, this);

                                }
                                else if (update.Value == 9000)
                                {
                                    eventArgs = DeviceInputEventArgs.CreatePOV(DeviceInputPOVDirection.Right, true, this);

                                }
                                else if (update.Value == 18000)
                                {
                                    eventArgs = DeviceInputEventArgs.CreatePOV(DeviceInputPOVDirection.Down, true, this);

                                }
                                else if (update.Value == 27000)
                                {
                                    eventArgs = DeviceInputEventArgs.CreatePOV(DeviceInputPOVDirection.Left, true, this);
                                }
                                if (eventArgs != null) {
                                    int button = -1;
                                    // The hat number follows "pointofviewcontrollers":
                                    // "pointofviewcontrollers1" gives 1, so an up push is named
                                    // "hat2_up". A centred hat (-1) keeps direction Unknown and
                                    // still gets its number.
                                    int.TryParse(updateOffset.Substring("pointofviewcontrollers".Length), out button);
                                    eventArgs.Button = button;
                                    InvokeInputEvent(eventArgs); 
                                }
                            }
                            else
                            {
                                // Unclassified offsets go to the listener by name.
                                DeviceInputListener.HandleUnknownInput(this, updateOffset);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from polling, translating or a handler ends the loop and the
                    // thread, so IsAlive turns false.
                    break;
                }
            }
        }
        /// <summary>
        /// Without a device no thread starts. Each call replaces the token source and thread, so
        /// only the latest thread can be cancelled.
        /// </summary>
        public override void Monitor()
        {
            if (joystick == null)
            {
                return;
            }
            source = new CancellationTokenSource();
            thread = new Thread(runner);
            thread.Name = "Joystick monitor";
            thread.Start(source.Token);
        }

        public override void Cancel()
        {
            source.Cancel();
            // A device never monitored still holds its unstarted placeholder thread.
            if (thread.IsAlive) thread.Join();
        }

        /// <summary>
        /// Equality uses the product GUID, so two joysticks of the same model compare equal.
        /// </summary>
        public override bool Equals(IDevice? other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.GetType() != this.GetType())
            {
                return false;
            }
            return other.HardwareId == this.HardwareId;
        }

        public override void Dispose()
        {
            // Dispose signals the loop without joining it. The lock makes any poll in progress
            // finish before the device is released.
            source.Cancel();
            lock (lockObject)
            {
                joystick?.Dispose();
            }
        }
    }
}
