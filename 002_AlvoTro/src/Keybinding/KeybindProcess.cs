/*
 * Captures one device input to bind to an action. BindActionAsync subscribes to the device
 * manager's input event, then polls every 50 ms until an input is stored, the listening window
 * ends or the caller's token source is cancelled. The event handler filters inputs by button type,
 * required device and settle delay, stores a match in a field and calls Cancel. Cancel ends the
 * window and also cancels the caller's token source. The outcome comes back as a
 * KeybindProcessResult that fails on timeout, cancellation or a keyboard escape.
 */
using AlvoTro.Device;
using AlvoTro.Config;
using System;
using System.Threading;
using System.Threading.Tasks;



namespace AlvoTro.Keybinding;

public class KeybindProcess
{
	private DeviceManager _registeredDevicesManager;
	private DeviceInputEventArgs _deviceInputEventArgs;
	private IDevice _specificDevice;
	private BindableAction _bindableAction;

	private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
	/// <summary>
	/// Both times start at MinValue, so Active reads false until a bind call sets them and again
	/// after Cancel resets them.
	/// </summary>
	private DateTime _timeout = DateTime.MinValue;
	private DateTime _listenStart = DateTime.MinValue;

	public int TimeLeft
	{
		get
		{
			if (_timeout <= DateTime.Now)
			{
				return 0;
			}
			else
			{
				return (int)(_timeout - _listenStart).TotalMilliseconds;
			}
		}
	}

	/// <summary>
	/// Active drives the wait loop: it turns false once the deadline has passed, because TimeLeft
	/// then returns 0.
	/// </summary>
	public bool Active
	{
		get
		{
			return TimeLeft > 0;
		}
	}

	public KeybindProcess(DeviceManager devicesManager)
	{
		_registeredDevicesManager = devicesManager;
	}

	public async Task<KeybindProcessResult> BindActionAsync(BindableAction action, CancellationTokenSource cancellationTokenSource, IDevice? device = null)
	{
		_deviceInputEventArgs = null;
		_specificDevice = device;
		_bindableAction = action;
		_cancellationTokenSource = cancellationTokenSource;
		// The handler is detached again after the loop, whatever ends it, so inputs after the call
		// returns are not captured.
		_registeredDevicesManager.DeviceInputReceived += deviceInputEventHandler;

		var listenStart = DateTime.Now;
		// For a start at t, input counts only after t plus the listening delay, and the loop stops
		// at t + 5050 ms.
		_timeout = listenStart + TimeSpan.FromMilliseconds(5050);
		_listenStart = listenStart + TimeSpan.FromMilliseconds(KeybindingConsts.KEYBIND_LISTENING_DELAY_MSEC);

		while (Active && _deviceInputEventArgs == null && !_cancellationTokenSource.IsCancellationRequested)
		{
			await Task.Delay(50);
		}

		_registeredDevicesManager.DeviceInputReceived -= deviceInputEventHandler;
		if (_deviceInputEventArgs != null)
		{
			DeviceInput? deviceInput = DeviceInput.FromDeviceInputEventArgs(_deviceInputEventArgs);
			// A capture that cannot be converted, or the keyboard's escape key, ends the bind
			// without a result.
			if (deviceInput == null || (deviceInput.Source?.Type == DeviceType.Keyboard && deviceInput.Name == "escape"))
			{
				return new KeybindProcessResult(false);
			}
			else
			{
				return new KeybindProcessResult(true, deviceInput);
			}
		}
		else
		{
			return new KeybindProcessResult(false);
		}
	}

	/// <summary>
	/// Same flow as BindActionAsync, but it listens on every device, leaves the stored action
	/// untouched and checks escape against SCButton instead of Name.
	/// </summary>
	public async Task<KeybindProcessResult> BindActionAsync_old(BindableAction action, CancellationTokenSource cancellationTokenSource)
	{
		_deviceInputEventArgs = null;
		_specificDevice = null;
		_cancellationTokenSource = cancellationTokenSource;
		_registeredDevicesManager.DeviceInputReceived += deviceInputEventHandler;

		var listenStart = DateTime.Now;
		_timeout = listenStart + TimeSpan.FromMilliseconds(5050);
		_listenStart = listenStart + TimeSpan.FromMilliseconds(KeybindingConsts.KEYBIND_LISTENING_DELAY_MSEC);

		while (Active && _deviceInputEventArgs == null && !_cancellationTokenSource.IsCancellationRequested)
		{
			await Task.Delay(50);
		}

		_registeredDevicesManager.DeviceInputReceived -= deviceInputEventHandler;
		if (_deviceInputEventArgs != null)
		{
			DeviceInput? deviceInput = DeviceInput.FromDeviceInputEventArgs(_deviceInputEventArgs);
			if (deviceInput == null || (deviceInput.Source?.Type == DeviceType.Keyboard && deviceInput.SCButton == "escape"))
			{
				return new KeybindProcessResult(false);
			}
			else
			{
				return new KeybindProcessResult(true, deviceInput);
			}
		}
		else
		{
			return new KeybindProcessResult(false);
		}
	}

	public async Task Cancel()
	{
		_timeout = DateTime.MinValue;
		_listenStart = DateTime.MinValue;
		// The token source was passed in by the caller, so cancelling it here also signals
		// anything else that shares it.
		if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
		{
			await _cancellationTokenSource.CancelAsync();
		}
	}

	private async void deviceInputEventHandler(object? sender, DeviceInputEventArgs args)
	{
		DateTime timeNow = DateTime.Now;
		if (args.Type == DeviceInputEventType.Button)
		{
			// Button 74 cancels the capture before any other filter runs, so nothing is stored and
			// the bind returns unsuccessful.
			if (args.Button == 74)
			{
				await Cancel();
				return;
			}
		}
		// Actions whose input type is "button" ignore every non-button event.
		if (_bindableAction?.InputType == "button")
		{
			if (args.Type != DeviceInputEventType.Button)
			{
				return;
			}
		}

		if (_specificDevice != null)
		{
			// When a device is given, only events whose source is that same object count.
			if (!ReferenceEquals(args.Source, _specificDevice))
			{
				return;
			}
		}

		// Only presses or moved axes after the 50 ms settle are captured, so releases never become
		// bindings; an axis counts as moved once it is outside the detection band.
		if (_listenStart < timeNow)
		{
			if (args.Pressed || (DeviceInput.FromDeviceInputEventArgs(args)?.Axis ?? DeviceInputAxis.Unknown) != DeviceInputAxis.Unknown)
			{
				_deviceInputEventArgs = args;
				await Cancel();
			}
		}
	}
}

/// <summary>
/// Success is false with no input for a timeout, a cancellation, an escape or an unconvertible
/// capture.
/// </summary>
public class KeybindProcessResult
{
	public bool Success { get; private set; }
	public DeviceInput? DeviceInput { get; private set; }
	public KeybindProcessResult(bool success, DeviceInput? deviceInput = null)
	{
		Success = success;
		DeviceInput = deviceInput;
	}
}
