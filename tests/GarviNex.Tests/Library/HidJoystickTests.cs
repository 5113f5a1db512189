/*
 * Tests the Linux joystick device, the device manager and the dummy device through their
 * monitoring threads. The first test writes raw joystick event records to a temporary file and
 * points a registered HidJoystick at it. It then collects the events that the manager raises. The
 * other tests check that a missing file ends the device thread, that registration events arrive in
 * order, that dummy replay halts on Stop and resumes on Start, and that Cancel returns on devices
 * never monitored.
 */
using AlvoTro.Device;
using AlvoTro.Device.Linux;
using Xunit;

namespace GarviNex.Tests.Library;

public class HidJoystickTests
{
    // One Linux joystick event record: time u32, value s16, type u8, number u8.
    static byte[] Record(short value, byte type, byte number) =>
        [.. BitConverter.GetBytes(0u), .. BitConverter.GetBytes(value), type, number];

    [Fact]
    public void ButtonPressOnJoystickFile_ReachesInputHandlerAsThatButton()
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, [
            .. Record(0, 0x81, 0),      // initial state of button 0: released
            .. Record(-32767, 0x02, 0), // axis 0 pushed
            .. Record(0, 0x02, 1),      // axis 1 centred
            .. Record(1, 0x01, 3)       // button 3 pressed
        ]);
        // The handler is attached to the manager, not the joystick, so events reach it only
        // because the joystick is registered; the lock guards the list, which the device thread
        // fills while the test thread polls it.
        var manager = new DeviceManager();
        var joystick = new HidJoystick("Test stick", "0001", "0002", file) { Instance = 1 };
        manager.RegisterDevice(joystick);
        var received = new List<DeviceInputEventArgs>();
        manager.DeviceInputReceived += (_, args) => { lock (received) received.Add(args); };

        joystick.Monitor();
        // SpinUntil gives up after 5 s without failing, so a short count shows up in the assertion
        // below.
        SpinWait.SpinUntil(() => { lock (received) return received.Count == 4; }, 5000);
        // Cancel comes before the delete so the monitoring thread is done with the file when it
        // goes.
        joystick.Cancel();
        File.Delete(file);

        Assert.Equal(4, received.Count);
        Assert.Equal(DeviceInputAxis.X, received[1].Axis);
        // A pushed axis counts as moved, a centred one does not.
        Assert.Equal((DeviceInputAxis.X, DeviceInputAxis.Unknown), (DeviceInput.FromDeviceInputEventArgs(received[1])!.Axis, DeviceInput.FromDeviceInputEventArgs(received[2])!.Axis));
        var press = received[3];
        Assert.Equal((DeviceInputEventType.Button, 3, true), (press.Type, press.Button, press.Pressed));
        // Button number 3 in the record becomes "button4" in the setting, and Instance 1 gives the
        // "js1" prefix.
        Assert.Equal("js1_button4", DeviceInput.FromDeviceInputEventArgs(press)!.Setting);
    }

    [Fact]
    public void MonitorOfAMissingJoystickFile_EndsTheDevicesThreadOnly()
    {
        // A Guid-named path under the temp folder that no file has.
        var joystick = new HidJoystick("Gone stick", "0001", "0002", Path.Join(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        joystick.Monitor();
        // The assertion fails if the device thread is still alive after 5 s; the test passes only
        // because Monitor's failure stays on that thread.
        Assert.True(SpinWait.SpinUntil(() => !joystick.IsAlive, 5000));
    }

    [Fact]
    public void DeviceManagerTellsOfDevicesRegisteredAndUnregistered()
    {
        var manager = new DeviceManager();
        var joystick = new HidJoystick("Test stick", "0001", "0002", "/dev/input/js9") { Instance = 1 };
        var told = new List<string>();
        manager.DeviceRegistered += (_, device) => told.Add("+" + device.Name);
        manager.DeviceUnregistered += (_, device) => told.Add("-" + device.Name);

        manager.RegisterDevice(joystick);
        manager.UnregisterDevice(joystick);
        Assert.Equal(new[] { "+Test stick", "-Test stick" }, told);
    }

    [Fact]
    public void DummyDeviceReplaysUntilStopResumesOnStartAndCancelEndsIt()
    {
        var dummy = new DummyDevice { Type = DeviceType.Joystick };
        dummy.AddPreprogrammedInputEventArgs(DeviceInputEventArgs.CreateButton(1, true, dummy));
        int count = 0;
        dummy.InputReceived += (_, _) => Interlocked.Increment(ref count);

        dummy.Monitor();
        Assert.True(SpinWait.SpinUntil(() => count > 0, 5000));
        dummy.Stop();
        // The pause lets a replay already under way land before the count is sampled; the next 300
        // ms must then add nothing.
        Thread.Sleep(100);
        int stopped = count;
        Thread.Sleep(300);
        Assert.Equal(stopped, count);
        dummy.Start();
        Assert.True(SpinWait.SpinUntil(() => count > stopped, 5000));
        // Cancel runs on a task so a hang fails the test after 5 s instead of blocking it.
        Assert.True(Task.Run(dummy.Cancel).Wait(5000));
        Assert.False(dummy.IsAlive);
    }

    [Fact]
    public void CancelOfADeviceNeverMonitored_ReturnsAtOnce()
    {
        // The DirectInput gamepad and joystick types are found by name in the IDevice assembly and
        // built with a fresh DirectInput and a random Guid, then cancelled without Monitor.
        foreach (string type in new[] { "DxGamepad", "DxJoystick" })
            ((IDevice)Activator.CreateInstance(typeof(IDevice).Assembly.GetType("AlvoTro.Device.Windows." + type)!, new SharpDX.DirectInput.DirectInput(), Guid.NewGuid())!).Cancel();
        new DummyDevice().Cancel();
        new HidJoystick("Test stick", "0001", "0002", "/dev/input/js9").Cancel();
    }
}
