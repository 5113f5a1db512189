using SharpDX.DirectInput;
using AlvoTro.Device.Linux;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using AlvoTro.Device.Windows;

namespace AlvoTro.Device;

/// <summary>
/// Event args when a device is detected or undetected
/// </summary>
public class DeviceDetectedEventArgs
{
	/// <summary>
	/// State of what has been detected, if false then the device has been lost
	/// </summary>
	public bool IsPresent { get; private set; }
	/// <summary>
	/// The device that has been detected
	/// </summary>
	public IDevice Device { get; private set; }
	/// <summary>
	/// Initialize a new instance
	/// </summary>
	/// <param name="device">The device change</param>
	/// <param name="IsPresent">Whether the device is present</param>
	public DeviceDetectedEventArgs(IDevice device, bool IsPresent)
	{
		Device = device;
		this.IsPresent = IsPresent;
	}
}
/// <summary>
/// Event args when a device changes properties
/// </summary>
public class DeviceChangedEventArgs
{
	/// <summary>
	/// Device that was changed
	/// </summary>
	public IDevice Device { get; private set; }
	/// <summary>
	/// Initializes the event args
	/// </summary>
	/// <param name="device">The device changed properties</param>
	public DeviceChangedEventArgs(IDevice device)
	{
		Device = device;
	}
}
/// <summary>
/// Listens for changes in detected devices for all supported operating systems
/// </summary>
public class DeviceDetector
{
	/// <summary>
	/// Single shared instance; all public members are static and act on it.
	/// </summary>
	private static readonly DeviceDetector instance = new();
	/// <summary>
	/// Interval between device polling in msec for changes
	/// </summary>
	private const int UPDATE_DEVICE_INTERVAL_MSEC = 2000;

	private Thread thread;
	private CancellationTokenSource source;
	private CancellationToken token;
	/// <summary>
	/// The list of automatically detected devices
	/// </summary>
	private List<IDevice> detected = new();
	/// <summary>
	/// The list of manually registered devices
	/// </summary>
	private List<IDevice> manualDevices = new();
	/// <summary>
	/// Cached device instance ids by device guid
	/// </summary>
	private Dictionary<Guid, int> cachedDeviceInstanceIds = new();
	/// <summary>
	/// Guards detected and manualDevices, which the detector thread and callers share
	/// </summary>
	private readonly object devicesLock = new();
	/// <summary>
	/// Determines if the detector has started
	/// </summary>
	private bool started;

	/// <summary>
	/// An event for when a device has been detected
	/// </summary>
	public static event OnDeviceDetectedEventArgsEventHandler DeviceDetected;
	/// <summary>
	/// An event for when a device has changed, e.g. the instance
	/// </summary>
	public static event OnDeviceChangedEventArgsEventHandler DeviceChanged;

	/// <summary>
	/// Starts the device detector
	/// </summary>
	public static void Start()
	{
		if (!instance.started)
		{
			instance.started = true;
			// The thread can start only once; after Stop, Start does nothing because started stays
			// true.
			instance.thread.Start(instance.token);
		}
	}
	/// <summary>
	/// The private instance constructors, loads event handlers and setups a cancellation source.
	/// </summary>
	private DeviceDetector()
	{
		source = new CancellationTokenSource();
		token = source.Token;
		thread = new Thread(manageDevices);
		thread.Name = "Device detector";
	}

	#region Managing devices
	/// <summary>
	/// Thread for managing devices detection and device updates
	/// </summary>
	/// <param name="obj">Instance of a <see cref="CancellationToken"/></param>
	/// <exception cref="Exception">Throws an exception if the input is not valid</exception>
	private void manageDevices(object? obj)
	{
		// The thread is started with the token boxed as an object, so anything else is rejected.
		if (obj == null || obj.GetType() != typeof(CancellationToken))
		{
			throw new Exception("Unable to manage devices without a cancellation token");
		}
		CancellationToken token = (CancellationToken)obj;
		while (!token.IsCancellationRequested)
		{
			updateDevices();
			// Cancellation is noticed only between polls, so stopping can take up to one interval,
			// two seconds.
			Thread.Sleep(UPDATE_DEVICE_INTERVAL_MSEC);
		}
		// Disposes detected devices only after the loop ends; manual devices are in detected too
		// and are disposed as well.
		foreach (var device in GetDetectedDevices())
		{
			device.Dispose();
		}
	}
	/// <summary>
	/// Polls for current detected devices in the OS, additions and removals
	/// </summary>
	private void updateDevices()
	{
		List<IDevice> removeDevices = new();

		var currentDevices = getAllDevices();

		foreach (var device in currentDevices)
		{
			// Relies on IDevice equality, since every poll builds new device objects.
			if (!GetDetectedDevices().Contains(device))
			{
				addDevice(device);
			}
		}
		lock (devicesLock)
		{
			foreach (var device in detected)
			{
				// Do not remove manual devices or remove the device at all if it is still alive
				if (!currentDevices.Contains(device) && !manualDevices.Contains(device) || !device.IsAlive)
				{
					removeDevices.Add(device);
				}
			}
		}

		foreach (var device in removeDevices)
		{
			removeDevice(device);
		}
	}
	/// <summary>
	/// Adds a device to the detect list
	/// </summary>
	/// <param name="device">The device to be added</param>
	private void addDevice(IDevice device)
	{
		lock (devicesLock)
		{
			// Instances count from 1 per type; a new device takes the lowest number that no present
			// device of its type holds, so a number freed by a removal is used again.
			device.Instance = 1;
			while (detected.Any(other => other.Type == device.Type && other.Instance == device.Instance)) device.Instance++;
			detected.Add(device);
		}
		// Monitoring starts before listeners are told, so handlers may get input straight away.
		device.Monitor();
		DeviceDetected?.Invoke(null, new DeviceDetectedEventArgs(device, true));
	}
	/// <summary>
	/// Removes a device out of the detect list
	/// </summary>
	/// <param name="device"></param>
	private void removeDevice(IDevice device)
	{
		lock (devicesLock)
		{
			detected.Remove(device);
			// A manual device is gone for good once it is no longer alive.
			manualDevices.Remove(device);
		}
		device.Dispose();
		// Raised after Dispose, so handlers receive a disposed device.
		DeviceDetected?.Invoke(null, new(device, false));
	}
	#endregion

	#region Public functions
	/// <summary>
	/// Adds an event handler to all connected devices
	/// </summary>
	/// <param name="handler">The <see cref="DeviceInputEvent"/> to use for events</param>
	public static void AddInputHandler(DeviceInputEvent handler)
	{
		// Only devices detected now get the handler; devices added later do not.
		foreach (var device in GetDetectedDevices())
		{
			device.InputReceived += handler;
		}
	}
	/// <summary>
	/// Removes a event handler from all connected devices
	/// </summary>
	/// <param name="handler"></param>
	public static void RemoveInputHandler(DeviceInputEvent handler)
	{
		foreach (var device in GetDetectedDevices())
		{
			device.InputReceived -= handler;
		}
	}
	/// <summary>
	/// Registers a device manually
	/// </summary>
	/// <param name="device"></param>
	public static void RegisterDevice(IDevice device)
	{
		// Added to detected as well as manual, so it is numbered and monitored like a found
		// device. Both lists change under the lock, so a poll cannot drop it in between.
		lock (instance.devicesLock)
		{
			if (!instance.detected.Contains(device))
			{
				instance.addDevice(device);
				instance.manualDevices.Add(device);
			}
		}
	}
	/// <summary>
	/// Updates the instance id of a device and invokes the <see cref="DeviceChanged"/> event if requested.
	/// </summary>
	/// <param name="device">The device to change the instance id of</param>
	/// <param name="instanceId">The new instance id</param>
	/// <param name="invokeChanged">Whether to invoke the device changed or not</param>
	public static void UpdateDeviceInstance(IDevice device, int instanceId, bool invokeChanged = false)
	{
		foreach (IDevice dev in GetDetectedDevices())
		{
			if (dev.Equals(device))
			{
				dev.Instance = instanceId;
				if (invokeChanged)
				{
					DeviceChanged?.Invoke(instance, new DeviceChangedEventArgs(dev));
				}
				break;
			}
		}
	}
	/// <summary>
	/// Cancels the device detector thread operation
	/// </summary>
	public static void Stop()
	{
		instance.source.Cancel();
	}
	#endregion

	#region Getters
	/// <summary>
	/// Gets the detected devices as a read-only list
	/// </summary>
	/// <returns>A read-only list of detected devices</returns>
	public static IDevice[] GetDetectedDevices()
	{
		lock (instance.devicesLock)
		{
			IDevice[] devices = new IDevice[instance.detected.Count];
			instance.detected.CopyTo(devices);
			return devices;
		}
	}
	/// <summary>
	/// Gets all detected devices and manual devices as a read-only list
	/// </summary>
	/// <returns>A read-only list of all devices</returns>
	public static IDevice[] GetAllDevices()
	{
		// A manual device sits in both lists, so it appears twice in the result.
		lock (instance.devicesLock)
		{
			IDevice[] devices = new IDevice[instance.detected.Count + instance.manualDevices.Count];
			instance.detected.CopyTo(devices);
			instance.manualDevices.CopyTo(devices, instance.detected.Count);
			return devices;
		}
	}

	/// <summary>
	/// Gets the detected device for a specific type and instance
	/// </summary>
	/// <param name="type">The device type</param>
	/// <param name="instanceNumber">The instance of the device</param>
	/// <returns>An instance of the device being detected at the time of calling this function, 
	/// if not present an instance of UndetectedDevice is returned</returns>
	/// <remarks>The device will still be returned even if not detected, make sure to check its state in your code.
	/// This is done in cases where a device is absent, but we need to preload the devices bindings.</remarks>
	/// <see cref="UndetectedDevice"/>
	public static IDevice GetDeviceInstance(DeviceType type, int instanceNumber)
	{
		List<IDevice> allDevices = new();
		lock (instance.devicesLock)
		{
			allDevices.AddRange(instance.detected);
			allDevices.AddRange(instance.manualDevices);
		}
		
		foreach (IDevice device in allDevices)
		{
			if (device.Type == type && device.Instance == instanceNumber)
			{
				return device;
			}
		}
		// Never returns null; an absent device comes back as a placeholder so its bindings can
		// still be loaded.
		return UndetectedDevice.Create(type, instanceNumber);
	}

	/// <summary>
	/// Gets all detected devices, instance ids and their device types
	/// </summary>
	/// <returns>Device instances</returns>
	public static List<SCXML.DeviceInstance> GetDetectedDeviceInstances()
	{
		List<SCXML.DeviceInstance> devices = new();
		foreach (IDevice device in GetDetectedDevices())
		{
			SCXML.DeviceInstance dev = SCXML.DeviceInstance.FromDevice(device);
			dev.Detected = true;
			devices.Add(dev);
		}
		return devices;
	}
	#endregion

	#region Platform supported logic
	/// <summary>
	/// Gets all devices currently connected to the OS
	/// </summary>
	/// <returns>The list of found devices</returns>
	private List<IDevice> getAllDevices()
	{
		List<IDevice> devices = new List<IDevice>();
		devices = getDevicesByType(DeviceType.Joystick);
		devices.AddRange(getDevicesByType(DeviceType.Keyboard));
		devices.AddRange(getDevicesByType(DeviceType.Gamepad));
		// Manual devices are added so the removal pass treats them as still present.
		lock (devicesLock)
		{
			devices.AddRange(manualDevices);
		}
		return devices;
	}
	/// <summary>
	/// Gets a specefic device type
	/// </summary>
	/// <param name="type">The type of device to get</param>
	/// <returns>A list of the selected type</returns>
	private List<IDevice> getDevicesByType(DeviceType type)
	{
		List<IDevice> devices = new List<IDevice>();
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			devices = getDevicesWindows(type);
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
		{
			devices = getDevicesLinux(type);
		}
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
		{
			// On any other platform no devices are returned without an error.
			throw new PlatformNotSupportedException();
		}
		return devices;
	}
	/// <summary>
	/// Gets a specific device or a list of all devices for Windows
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private List<IDevice> getDevicesWindows(DeviceType type = DeviceType.Unknown)
	{
		List<IDevice> devices = new List<IDevice>();
		SharpDX.DirectInput.DirectInput directInput = new DirectInput();
		// The DirectInput device list is read once for each DirectX type mapped from type, keeping
		// only the devices of that DirectX type.
		foreach (SharpDX.DirectInput.DeviceType dxType in Windows.DirectXDevice.DeviceTypeToDxDeviceType(type))
		{
			foreach (SharpDX.DirectInput.DeviceInstance dev in directInput.GetDevices().Where(found => found.Type == dxType))
			{
				Windows.DirectXDevice device = null;
				switch (dev.Type)
				{
					case SharpDX.DirectInput.DeviceType.Joystick:
					case SharpDX.DirectInput.DeviceType.FirstPerson:
						device = new Windows.DxJoystick(directInput, dev.InstanceGuid);
						break;
					case SharpDX.DirectInput.DeviceType.Gamepad:
						device = new Windows.DxGamepad(directInput, dev.InstanceGuid);
						break;
					case SharpDX.DirectInput.DeviceType.Keyboard:
						continue; // keyboards are skipped
					default:
						break;
				}
				if (device != null)
				{
					devices.Add(device);
				}
			}
		}
		return devices;
	}

	private List<IDevice> getDevicesLinux(DeviceType type = DeviceType.Unknown)
	{
		List<IDevice> devices = new();
		// Each block in this file, separated by a blank line, describes one input device.
		var entries = File.ReadAllText("/proc/bus/input/devices").Split("\n\n").ToList();
		foreach (var entry in entries)
		{
			var hi = new HidInfo();
			if (entry == "")
			{
				continue;
			}
			foreach (var l in entry.Split('\n').ToList())
			{
				// Lines look like "N: Name=..."; the three characters before the key are skipped.
				// A line with no '=' makes Substring throw.
				var prefix = l.Substring(3, l.IndexOf("=") - 3);
				if (prefix== "Bus")
				{
					string[] items = l.Substring(3).Split(' ');
					foreach (var item in items)
					{
						var info = item.Split('=');
						switch (info[0])
						{
							case "Bus":
								hi.Bus = info[1];
								break;
							case "Vendor":
								hi.Vendor = info[1];
								break;
							case "Product":
								hi.Product = info[1];
								break;
						}
					}
				}
				else if (prefix == "Name")
				{
					hi.Name = l.Substring(l.IndexOf("=") + 1).Trim('"');
				}
				else if (prefix == "Handlers")
				{
					hi.Handlers = l.Substring(l.IndexOf("=") + 1);
				}
			}
			// Only joysticks are supported on Linux; other types give an empty list.
			if (type == DeviceType.Joystick)
			{
				string[] items = hi.Handlers.Split(' ');
				foreach (var item in items)
				{
					// Handlers such as js0 mark a joystick device node.
					if (item.Length > 2 && item.Substring(0, 2) == "js")
					{
						// The volume separator is '/' on Linux, so this builds /dev/input/jsN.
						hi.FileName = Path.VolumeSeparatorChar +
							Path.Join("dev", "input", item);
						
						IDevice device = new HidJoystick(
							hi.Name,
							hi.Product,
							hi.Vendor,
							hi.FileName
						);
						devices.Add(device);
					}
				}
			}
		}
		return devices;
	}
	#endregion
	/// <summary>
	/// Gets a group of dummy devices for creating new profiles
	/// </summary>
	/// <returns>The list of dummy devices</returns>
	public static List<IDevice> GetDummyDevices()
	{
		return new List<IDevice>()
		{
			new DummyDevice()
			{
				Name = "Dummy Keyboard",
				HardwareId = new Guid("8bf2fc5a-4cc2-4e74-8596-ba9c0fb7a5c8"),
				Type = DeviceType.Keyboard
			},
			new DummyDevice()
			{
				Name = "Dummy Joystick",
				HardwareId = new Guid("7a5cbc57-eb32-4507-8ead-fbf1a95a1f52"),
				Type = DeviceType.Joystick
			},
			new DummyDevice()
			{
				Name = "Dummy Gamepad",
				HardwareId = new Guid("f25639eb-2737-4d3d-8304-1708c032a58b"),
				Type = DeviceType.Gamepad
			},
			new DummyDevice()
			{
				Name = "Dummy Mouse",
				HardwareId = new Guid("3eb2a1b8-ea95-4504-a41c-b063fd35140d"),
				Type = DeviceType.Mouse
			}
		};
	}
	/// <summary>
	/// Gets the amount of devices currently being detected for a specific device type
	/// </summary>
	/// <param name="type">The device type</param>
	/// <returns>The amount of devices present for the type</returns>
	public static int DeviceCount(DeviceType type)
	{
		int count = 0;
		foreach (var device in GetDetectedDevices())
		{
			if (device.Type == type)
			{
				count++;
			}
		}
		return count;
	}
}
