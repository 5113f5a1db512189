// Stand-in for the SharpDX.DirectInput package (Windows DirectInput), which NuGet does not serve.
// Only the members the library calls; no device is ever found here (GetDevices returns nothing).
namespace SharpDX.DirectInput
{
    public enum DeviceType { Device, Mouse, Keyboard, Joystick, Gamepad, FirstPerson }

    public class DeviceInstance
    {
        public DeviceType Type { get; set; }
        public Guid InstanceGuid { get; set; }
        public string InstanceName { get; set; } = "";
        public Guid ProductGuid { get; set; }
    }

    public class DirectInput
    {
        public IEnumerable<DeviceInstance> GetDevices() => [];
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    public abstract class Device : IDisposable
    {
        public DeviceInstance Information { get; } = new DeviceInstance();
        public DeviceProperties Properties { get; } = new DeviceProperties();
        /// <summary>
        /// Empty bodies in this stub; in SharpDX these acquire, poll and release the DirectInput
        /// device.
        /// </summary>
        public void Acquire() { }
        public void Poll() { }
        public void Dispose() { }
    }

    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid deviceGuid) { Information.InstanceGuid = deviceGuid; }
        /// <summary>
        /// Always an empty array in this stub, for Keyboard below as well, so no stick or key input
        /// ever arrives; SharpDX returns the updates the device buffered since the last read.
        /// </summary>
        public JoystickUpdate[] GetBufferedData() => [];
    }

    public class Keyboard : Device
    {
        public Keyboard(DirectInput directInput) { Information.Type = DeviceType.Keyboard; }
        public KeyboardUpdate[] GetBufferedData() => [];
    }

    public struct JoystickUpdate
    {
        public JoystickOffset Offset { get; set; }
        public int Value { get; set; }
    }

    public struct KeyboardUpdate
    {
        public Key Key { get; set; }
        public bool IsPressed { get; set; }
    }

    /// <summary>
    /// Members here count up from 0; in SharpDX they carry DirectInput's data offsets, as Key below
    /// carries its scan codes, so their numeric values differ.
    /// </summary>
    public enum JoystickOffset
    {
        X, Y, Z, RotationX, RotationY, RotationZ, Sliders0, Sliders1, PointOfViewControllers0, PointOfViewControllers1,
        PointOfViewControllers2, PointOfViewControllers3, Buttons0, Buttons1, Buttons2, Buttons3, Buttons4, Buttons5, Buttons6, Buttons7,
        Buttons8, Buttons9, Buttons10, Buttons11, Buttons12, Buttons13, Buttons14, Buttons15, Buttons16, Buttons17,
        Buttons18, Buttons19, Buttons20, Buttons21, Buttons22, Buttons23, Buttons24, Buttons25, Buttons26, Buttons27,
        Buttons28, Buttons29, Buttons30, Buttons31, Buttons32, Buttons33, Buttons34, Buttons35, Buttons36, Buttons37,
        Buttons38, Buttons39, Buttons40, Buttons41, Buttons42, Buttons43, Buttons44, Buttons45, Buttons46, Buttons47,
        Buttons48, Buttons49, Buttons50, Buttons51, Buttons52, Buttons53, Buttons54, Buttons55, Buttons56, Buttons57,
        Buttons58, Buttons59, Buttons60, Buttons61, Buttons62, Buttons63, Buttons64, Buttons65, Buttons66, Buttons67,
        Buttons68, Buttons69, Buttons70, Buttons71, Buttons72, Buttons73, Buttons74, Buttons75, Buttons76, Buttons77,
        Buttons78, Buttons79, Buttons80, Buttons81, Buttons82, Buttons83, Buttons84, Buttons85, Buttons86, Buttons87,
        Buttons88, Buttons89, Buttons90, Buttons91, Buttons92, Buttons93, Buttons94, Buttons95, Buttons96, Buttons97,
        Buttons98, Buttons99, Buttons100, Buttons101, Buttons102, Buttons103, Buttons104, Buttons105, Buttons106, Buttons107,
        Buttons108, Buttons109, Buttons110, Buttons111, Buttons112, Buttons113, Buttons114, Buttons115, Buttons116, Buttons117,
        Buttons118, Buttons119, Buttons120, Buttons121, Buttons122, Buttons123, Buttons124, Buttons125, Buttons126, Buttons127,
    }

    public enum Key
    {
        A, B, C, D, E, F, G, H, I, J,
        K, L, M, N, O, P, Q, R, S, T,
        U, V, W, X, Y, Z, F1, F2, F3, F4,
        F5, F6, F7, F8, F9, F10, F11, F12, NumberLock, Divide,
        Multiply, Subtract, Add, NumberPadComma, NumberPadEnter, NumberPad0, NumberPad1, NumberPad2, NumberPad3, NumberPad4,
        NumberPad5, NumberPad6, NumberPad7, NumberPad8, NumberPad9, LeftAlt, RightAlt, LeftShift, RightShift, LeftControl,
        RightControl, Insert, Home, Delete, End, PageUp, PageDown, PrintScreen, ScrollLock, Pause,
        Up, Down, Left, Right, Escape, Minus, Underline, Equals, Semicolon, Apostrophe,
        Back, Tab, LeftBracket, RightBracket, Return, Capital, Colon, Backslash, Comma, Period,
        Slash, Space, D1, D2, D3, D4, D5, D6, D7, D8,
        D9, D0, Decimal, Oem102, Grave, RightWindowsKey, LeftWindowsKey, Applications,
    }
}
