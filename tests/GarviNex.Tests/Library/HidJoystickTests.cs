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
            .. Record(1, 0x01, 3)       // button 3 pressed
        ]);
        var manager = new DeviceManager();
        var joystick = new HidJoystick("Test stick", "0001", "0002", file) { Instance = 1 };
        manager.RegisterDevice(joystick);
        var received = new List<DeviceInputEventArgs>();
        manager.DeviceInputReceived += (_, args) => { lock (received) received.Add(args); };

        joystick.Monitor();
        SpinWait.SpinUntil(() => { lock (received) return received.Count == 3; }, 5000);
        joystick.Cancel();
        File.Delete(file);

        Assert.Equal(3, received.Count);
        Assert.Equal(DeviceInputAxis.X, received[1].Axis);
        var press = received[2];
        Assert.Equal((DeviceInputEventType.Button, 3, true), (press.Type, press.Button, press.Pressed));
        Assert.Equal("js1_button4", DeviceInput.FromDeviceInputEventArgs(press)!.Setting);
    }
}
