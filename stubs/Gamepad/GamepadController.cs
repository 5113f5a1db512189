// Stand-in for the Gamepad package (Linux joystick reader), which NuGet does not serve.
// Reads the 8-byte event records of a joystick device file such as /dev/input/js0:
// time u32, value s16, type u8 (0x01 button, 0x02 axis, 0x80 initial-state flag), number u8.
namespace Gamepad
{
    public class ButtonEventArgs : EventArgs
    {
        public byte Button { get; init; }
        public bool Pressed { get; init; }
    }

    public class AxisEventArgs : EventArgs
    {
        public byte Axis { get; init; }
        public short Value { get; init; }
    }

    public class GamepadController : IDisposable
    {
        private readonly FileStream stream;
        private Thread? reader;
        private EventHandler<ButtonEventArgs>? buttonChanged;
        private EventHandler<AxisEventArgs>? axisChanged;

        // Reading starts once both events have a handler (the caller sets both right after
        // opening), so no record is read before anyone listens.
        public event EventHandler<ButtonEventArgs>? ButtonChanged
        {
            add { buttonChanged += value; StartReading(); }
            remove { buttonChanged -= value; }
        }

        public event EventHandler<AxisEventArgs>? AxisChanged
        {
            add { axisChanged += value; StartReading(); }
            remove { axisChanged -= value; }
        }

        public GamepadController(string deviceFile = "/dev/input/js0")
        {
            stream = new FileStream(deviceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        }

        private void StartReading()
        {
            lock (stream)
            {
                if (reader != null || buttonChanged == null || axisChanged == null) return;
                reader = new Thread(Read) { IsBackground = true, Name = "Gamepad " + stream.Name };
                reader.Start();
            }
        }

        private void Read()
        {
            byte[] record = new byte[8];
            try
            {
                while (true)
                {
                    int got = 0;
                    while (got < 8)
                    {
                        int n = stream.Read(record, got, 8 - got);
                        if (n == 0) return; // end of file (a device file never ends)
                        got += n;
                    }
                    short value = BitConverter.ToInt16(record, 4);
                    int type = record[6] & ~0x80;
                    byte number = record[7];
                    if (type == 0x01)
                        buttonChanged?.Invoke(this, new ButtonEventArgs { Button = number, Pressed = value != 0 });
                    else if (type == 0x02)
                        axisChanged?.Invoke(this, new AxisEventArgs { Axis = number, Value = value });
                }
            }
            catch (ObjectDisposedException) { }
            catch (IOException) { }
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
