/*
 * Registry of connected devices, each identified by a device type and an instance number of 1 or
 * more that is unique within that type. Registering subscribes to a device's InputReceived so its
 * events resurface on DeviceInputReceived, and registration changes raise DeviceRegistered or
 * DeviceUnregistered. SetInstanceId and SwapInstanceIds renumber devices in place.
 * GetDeviceListsByProfile compares a profile's device entries with the registered devices and
 * sorts them into Active, Absent and Available.
 */
using System.Collections.Generic;
using AlvoTro.Keybinding;
using AlvoTro.SCXML;

namespace AlvoTro.Device;

public class DeviceLists
{
    public HashSet<IDevice> Available = new HashSet<IDevice>(); // Connected and registered, but not used by profile
    public HashSet<IDevice> Active = new HashSet<IDevice>(); // Connected and registered and used by profile
    public HashSet<IDevice> Absent = new HashSet<IDevice>(); // Used by profile but not registered
}

public class DeviceInstanceRegisterException : Exception
{
    public DeviceInstanceRegisterException(string error) : base(error)
    {
    }
}


public class DeviceManager
{
    /// <summary>
    /// Membership uses the set's equality for IDevice, while uniqueness by type and instance is
    /// enforced separately in RegisterDevice.
    /// </summary>
    private readonly HashSet<IDevice> _registeredDevices = new();

    public int RegisteredDevicesCount => _registeredDevices.Count;

    public bool RegisterDevice(IDevice device)
    {
        // The instance check below also throws when Instance is below 1, so a device needs an
        // instance number of at least 1 before it is registered.
        if (device.Type == DeviceType.All || device.Type == DeviceType.Unknown)
        {
            throw new ArgumentException($"Cannot add device of type {device.Type}");
        }

        if (DeviceInstanceExists(device.Type, device.Instance))
        {
            throw new DeviceInstanceRegisterException($"Cannot add device. Duplicate instance: {device.Instance}");
        }

        // Subscription happens before the add, and a device that is already in the set stays
        // subscribed even though Add returns false.
        device.InputReceived += inputReceivedEventHandler;

        bool added = _registeredDevices.Add(device);
        // The event fires only for a real addition, never for a device already in the set.
        if (added) DeviceRegistered?.Invoke(this, device);
        return added;
    }

    /**
     * Finds the registered IDevice matching a deviceInstance
     */
    public IDevice? GetDeviceFromDeviceInstance(DeviceInstance deviceInstance)
    {
        DeviceType deviceType = DeviceType.Unknown;
        // Matches only these exact lowercase names; any other type string returns null.
        switch (deviceInstance.Type)
        {
            case "keyboard":
                deviceType = DeviceType.Keyboard;
                break;
            case "joystick":
                deviceType = DeviceType.Joystick;
                break;
            case "mouse":
                deviceType = DeviceType.Mouse;
                break;
            case "gamepad":
                deviceType = DeviceType.Gamepad;
                break;
            default:
                return null;
        }

        int instanceInt = 0;
        // Non-numeric text returns null, but "0" or a negative number parses and then makes
        // GetDeviceByInstance throw.
        if (!Int32.TryParse(deviceInstance.Instance, out instanceInt)) return null;
        return GetDeviceByInstance(deviceType, instanceInt);
    }

    public bool UnregisterDevice(IDevice device)
    {
        // Unsubscribes even if the device was never registered, which is harmless for an event.
        device.InputReceived -= inputReceivedEventHandler;
        bool removed = _registeredDevices.Remove(device);
        if (removed) DeviceUnregistered?.Invoke(this, device);
        return removed;
    }


    public delegate void OnDeviceChanged(object? sender, IDevice e);

    public event OnDeviceChanged? DeviceRegistered;
    public event OnDeviceChanged? DeviceUnregistered;
    public event DeviceInputEvent? DeviceInputReceived;

    private void inputReceivedEventHandler(object? sender, DeviceInputEventArgs args)
    {
        DeviceInputReceived?.Invoke(sender, args);
    }

    public bool SetInstanceId(DeviceType type, int oldInstance, int newInstanceId)
    {
        if (oldInstance < 1 || newInstanceId < 1)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: new instance number must be 1 or more");
        }

        if (oldInstance == newInstanceId) return true; // technically, this did nothing, I guess.

        var oldInstanceObject = GetDeviceByInstance(type, oldInstance);
        if (oldInstanceObject == null) return false;
        // The move fails, and nothing changes, when the old slot is empty or the new number is
        // already taken.
        if (DeviceInstanceExists(type, newInstanceId)) return false;
        oldInstanceObject.Instance = newInstanceId;
        return true;
    }

    public bool SwapInstanceIds(DeviceType type, int instanceA, int instanceB)
    {
        if (instanceA < 1 || instanceB < 1)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: new instance number must be 1 or more");
        }

        if (instanceA == instanceB) return true; // technically, this did nothing, I guess.
        var devA = GetDeviceByInstance(type, instanceA);
        var devB = GetDeviceByInstance(type, instanceB);
        if (devA == null || devB == null) return false;
        // Both devices must exist; with A=1 and B=2, devA ends as 2 and devB as 1.
        devA.Instance = instanceB;
        devB.Instance = instanceA;
        return true;
    }

    public DeviceLists GetDeviceListsByProfile(Profile profile, bool optimisticMapping)
    {
        DeviceLists lists = new DeviceLists();
        foreach (var deviceInstance in profile.GetDeviceInstances())
        {
            IDevice? foundDevice = null;
            // A non-numeric instance leaves the number at 0, which matches no registered device
            // and becomes the placeholder's instance.
            int.TryParse(deviceInstance.Instance, out var deviceInstanceNumber);
            foreach (var device in _registeredDevices)
            {
                // Keyboard, mouse and gamepad entries match every registered device of that type
                // regardless of instance. Joystick entries match by instance number when
                // optimisticMapping is set, and otherwise by the entry's own Equals against the
                // device.
                if ((deviceInstance.Type == "keyboard" && device.Type == DeviceType.Keyboard)
                    || (deviceInstance.Type == "mouse" && device.Type == DeviceType.Mouse)
                    || (deviceInstance.Type == "gamepad" && device.Type == DeviceType.Gamepad)
                    || (deviceInstance.Type == "joystick" && device.Type == DeviceType.Joystick &&
                        ((optimisticMapping && deviceInstanceNumber == device.Instance) ||
                         (!optimisticMapping && deviceInstance.Equals(device)))))
                {
                    foundDevice = device;
                    // Every matching device is added, not just the first; foundDevice ends as the
                    // last match.
                    lists.Active.Add(device);
                }
            }

            if (foundDevice == null)
            {
                // Profile entries with no registered match get an UndetectedDevice placeholder, so
                // the profile's needs still show up.
                foundDevice = UndetectedDevice.Create(KeybindingConsts.ParseDeviceType(deviceInstance.Type), deviceInstanceNumber);
                lists.Absent.Add(foundDevice);
            }
        }

        // Absent holds only placeholders, so in practice this moves every registered device not
        // matched above into Available.
        foreach (var device in _registeredDevices)
        {
            if (!lists.Absent.Contains(device) && !lists.Active.Contains(device))
            {
                lists.Available.Add(device);
            }
        }

        // Always add mouse and keyboard to active output
        foreach (var device in lists.Available.Where(device =>
                     device.Type == DeviceType.Mouse || device.Type == DeviceType.Keyboard).ToList())
        {
            // The ToList snapshot above is what lets this loop remove from Available while it
            // iterates.
            lists.Active.Add(device);
            lists.Available.Remove(device);
            lists.Absent.Remove(device);
        }

        return lists;
    }

    public IDevice? GetDeviceByInstance(DeviceType deviceType, int instance)
    {
        if (deviceType == DeviceType.All || deviceType == DeviceType.Unknown)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: cannot pass All or Unknown devices");
        }

        if (instance < 1)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: searched instance must be 1 or more");
        }

        // When more than one device shares the number, the first in set enumeration order is
        // returned; when none does, the result is null.
        return _registeredDevices.Where(device => device.Type == deviceType && device.Instance == instance)
            .FirstOrDefault();
    }

    public bool DeviceInstanceExists(DeviceType deviceType, int instance)
    {
        if (deviceType == DeviceType.All || deviceType == DeviceType.Unknown)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: cannot pass All or Unknown devices");
        }

        if (instance < 1)
        {
            throw new ArgumentException(
                "Failed checking if device instance exists: searched instance must be 1 or more");
        }

        // True only for exactly one match; zero matches and duplicate matches both give false.
        return _registeredDevices.Where(device => device.Type == deviceType && device.Instance == instance).Count() ==
               1;
    }
}
