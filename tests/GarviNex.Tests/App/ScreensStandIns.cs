using System.Diagnostics;
using System.Reflection;
using AlvoTro.Device;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;

namespace GarviNex.Tests.App;

/// <summary>
/// Stand-ins for what is outside the app: the system's file and folder pickers (each answers with
/// <see cref="Next"/>, or nothing when it is null), a plugged-in joystick, and the system opener.
/// </summary>
public class StandIn : DispatchProxy
{
    public static string? Next;
    string path = "";
    Guid id;
    int instance;
    public bool Alive = true;
    DeviceInputEvent? input;

    public class Pickers : IStorageProviderFactory
    {
        public IStorageProvider CreateProvider(TopLevel topLevel) => Make<IStorageProvider>("");
    }

    static T Make<T>(string path, Guid id = default)
    {
        var item = Create<T, StandIn>()!;
        ((StandIn)(object)item).path = path;
        ((StandIn)(object)item).id = id;
        return item;
    }

    /// <summary>A joystick named <paramref name="product"/>, detected until Alive is false.</summary>
    public static IDevice Joystick(string product, Guid id) => Make<IDevice>(product, id);

    /// <summary>
    /// Unplugs a joystick for good: no longer alive, so the detector's next poll drops it, from its
    /// hand-registered devices too.
    /// </summary>
    public static void Unplug(IDevice joystick)
    {
        ((StandIn)(object)joystick).Alive = false;
        TestApp.WaitFor(() => !DeviceDetector.GetAllDevices().Contains(joystick));
    }

    /// <summary>How many handlers listen to the joystick's input.</summary>
    public int Handlers => input?.GetInvocationList().Length ?? 0;

    /// <summary>Presses the joystick's button <paramref name="button"/> (counted from 0).</summary>
    public void Press(int button) => input?.Invoke(this, DeviceInputEventArgs.CreateButton(button, true, (IDevice)(object)this));
    /// <summary>Moves the joystick's <paramref name="axis"/> to <paramref name="value"/> (unsigned, centre 32768).</summary>
    public void Move(DeviceInputAxis axis, ushort value) => input?.Invoke(this, DeviceInputEventArgs.CreateAxis(axis, unchecked((short)value), (IDevice)(object)this));

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>(Next == null ? [] : [Make<IStorageFolder>(Next)]),
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(Next == null ? [] : [Make<IStorageFile>(Next)]),
        "TryGetFolderFromPathAsync" => Task.FromResult<IStorageFolder?>(null),
        "get_Path" => new Uri(path),
        "get_Name" => path,
        "get_HardwareId" => id,
        "get_ProductId" or "get_VendorId" => "0000",
        "get_Type" => DeviceType.Joystick,
        "get_Instance" => instance,
        "set_Instance" => instance = (int)args![0]!,
        "get_IsAlive" => Alive,
        "add_InputReceived" => input += (DeviceInputEvent)args![0]!,
        "remove_InputReceived" => input -= (DeviceInputEvent)args![0]!,
        "get_AutoDetected" or "get_CanBookmark" => false,
        "get_CanOpen" or "get_CanSave" or "get_CanPickFolder" => true,
        "Equals" => args![0] is IDevice other && other.HardwareId == id,
        _ => null,
    };

    /// <summary>Runs <paramref name="job"/> with a system opener (xdg-open) that writes down what it is handed.</summary>
    public static string[] Opened(Action job, int count)
    {
        string bin = Directory.CreateDirectory(Path.Join(TestApp.Home, "opener")).FullName;
        string log = Path.Join(bin, "opened.txt");
        File.WriteAllText(Path.Join(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{log}'\n");
        File.SetUnixFileMode(Path.Join(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        File.Delete(log);
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            job();
            var watch = Stopwatch.StartNew();
            while ((!File.Exists(log) || File.ReadAllLines(log).Length < count) && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(50);
            return File.ReadAllLines(log);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
