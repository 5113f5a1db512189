/*
 * Captures the next single device input for a binding, in one of two ways. ListenAsync polls every
 * 50 ms until listenAsyncInputHandler has turned an event into a DeviceInput, the deadline passes,
 * or the token is cancelled. Listen instead registers inputHandler, which filters events by the
 * requested kind, builds strokes with the currently held modifiers, and hands exactly one result
 * to the callback through dispatch; a background thread calls CancelListen if nothing arrives in
 * time. The instance fields carry the state of one session at a time, and _lock guards the handler
 * and filter. The static events report when listening starts and stops, and relay descriptions
 * passed to HandleUnknownInput.
 */
using AlvoTro.Keybinding;
using System.Threading;

namespace AlvoTro.Device;

public class DeviceInputListeningEventArgs : EventArgs
{
    public bool Listening;
}

public delegate void DeviceInputListeningEventHandler(object? source, DeviceInputListeningEventArgs args);

public class UnknownDeviceInputEventArgs : EventArgs
{
    public string Description { get; set; } = string.Empty;
}

public delegate void UnknownDeviceInputEventHandler(object? source, UnknownDeviceInputEventArgs args);

public class DeviceInputListener
{
    /// <summary>
    /// Replaced on each ListenAsync or Listen call; cancelling it is what stops the timeout thread
    /// and the polling loop.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new();
    private Action<DeviceInput>? listenHandler;
    private DeviceInputEventType listenInputType;

    private object _lock = new object();
    /// <summary>
    /// Serves as the result slot for ListenAsync, where null means nothing has been captured yet.
    /// </summary>
    private DeviceInput _deviceInput = new DeviceInput();

    public static event DeviceInputListeningEventHandler? ListenChange;
    public static event UnknownDeviceInputEventHandler? UnknownInputReceived;

    /**
     * We're listening for inputs, and this can be cancelled nicely.
     * 
     */
    public async Task<DeviceInput?> ListenAsync(CancellationTokenSource? cancellationTokenSource = null)
    {
        // Cancels any earlier session's token first, so a running timeout thread or an earlier
        // polling loop ends before this one starts.
        if (_cancellationTokenSource != null)
        {
            await _cancellationTokenSource.CancelAsync();
        }

        _cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
        // The same 5000 ms deadline as the timeout thread.
        DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(KeybindingConsts.TIMEOUT_MSEC);
        bool exceeded = false;
        // Must be null before the handler is added, otherwise the ??= in the handler would keep
        // the old value and the loop would exit at once.
        _deviceInput = null;
        DeviceDetector.AddInputHandler(listenAsyncInputHandler);
        // Ends on the first captured input, on the deadline, or on cancellation; the 50 ms delay
        // caps how late a captured input is noticed.
        while (!exceeded && _deviceInput == null && !_cancellationTokenSource.IsCancellationRequested)
        {
            await Task.Delay(50);
            exceeded = timeout < DateTime.Now;
        }
        DeviceDetector.RemoveInputHandler(listenAsyncInputHandler);
        // Either we need to exit now:
        if (exceeded)
        {
            // On cancellation, as opposed to timeout, the captured input is returned, or null if
            // none arrived.
            return null;
        }

        return _deviceInput;
    }

    private void listenAsyncInputHandler(object? sender, DeviceInputEventArgs args)
    {
        lock (_lock)
        {
            // Only the first event that converts is kept; a sourceless event converts to null, so
            // the slot stays open for the next event.
            _deviceInput ??= DeviceInput.FromDeviceInputEventArgs(args);

        }
    }


    public void Listen(DeviceInputEventType type, Action<DeviceInput?> handler, CancellationTokenSource? cancellationToken)
    {
        // May be null, in which case no timeout thread is started and listening lasts until an
        // input is dispatched or CancelListen runs.
        _cancellationTokenSource = cancellationToken;
        DeviceDetector.AddInputHandler(inputHandler);
        _deviceInput = new DeviceInput();
        // inputHandler returns early while listenHandler is null, so events arriving before this
        // block are ignored.
        lock (_lock)
        {
            listenHandler = handler;
            listenInputType = type;
        }

        ListenChange?.Invoke(null, new DeviceInputListeningEventArgs { Listening = true });

        if (_cancellationTokenSource != null)
        {
            var thread = new Thread(timeout);
            // The token is passed as a boxed object, which is why timeout checks its runtime type.
            thread.Start(_cancellationTokenSource.Token);
        }
    }

    public void Listen(DeviceInputEventType type, Action<DeviceInput?> handler)
    {
        // Always supplies a fresh token source, so this overload always has a timeout.
        Listen(type, handler, new CancellationTokenSource());
    }

    private void timeout(object? o)
    {
        // Exits at once if the argument is anything other than a CancellationToken.
        if (o == null || o.GetType() != typeof(CancellationToken))
        {
            return;
        }
        var token = (CancellationToken)o;
        var dt1 = DateTime.Now;
        TimeSpan deltadt = TimeSpan.Zero;
        while (!token.IsCancellationRequested)
        {
            deltadt = DateTime.Now - dt1;
            if (deltadt.TotalMilliseconds > KeybindingConsts.TIMEOUT_MSEC)
            {
                // CancelListen also cancels the token, but the method returns directly rather than
                // waiting for the loop to see it.
                CancelListen();
                return;
            }

            Thread.Sleep(50);
        }
    }

    private void deviceInputDeviceHandler(object? sender, DeviceInputEventArgs args)
    {
        inputHandler(sender, args);
    }

    /**
     * Sets our DeviceInput to wherever it needs to be
     */
    private void inputHandler(object? sender, DeviceInputEventArgs args)
    {
        lock (_lock)
        {
            // Returning here is also what makes the handler inert after CancelListen or dispatch
            // has cleared listenHandler.
            if (listenHandler == null || args.Source == null) return;
            // An Axis listen accepts axis and rotation events, and a Button listen accepts button
            // and POV events; any other requested kind, such as Unknown, accepts everything.
            if (this.listenInputType == DeviceInputEventType.Axis
                && args.Type != DeviceInputEventType.Axis && args.Type != DeviceInputEventType.Rotation)
            {
                return;
            }

            if (this.listenInputType == DeviceInputEventType.Button
                && args.Type != DeviceInputEventType.Button && args.Type != DeviceInputEventType.POV)
            {
                return;
            }

            DeviceInput input = new DeviceInput();
            input.Source = args.Source;
            if (args.Type == DeviceInputEventType.POV)
            {
                // Only joystick and gamepad POV hats are bound.
                if (args.Source.Type != DeviceType.Joystick && args.Source.Type != DeviceType.Gamepad)
                {
                    return;
                }

                input.Direction = args.Direction;
                input.Strokes = getStrokes(args);
                dispatch(input);
                return;
            }
            else if (args.Type == DeviceInputEventType.Button)
            {
                // Joystick and gamepad buttons dispatch on either press or release; keyboard and
                // mouse below dispatch only on press.
                if (args.Source.Type == DeviceType.Joystick || args.Source.Type == DeviceType.Gamepad)
                {
                    input.HardwareButton = args.Button;
                    input.Strokes = getStrokes(args);
                    dispatch(input);
                    return;
                }
                if (args.Source.Type == DeviceType.Keyboard && args.Pressed)
                {
                    input.HardwareButton = args.Button;
                    input.Strokes = getStrokes(args);
                    dispatch(input);
                    return;
                }
                if (args.Source.Type == DeviceType.Mouse && args.Pressed)
                {
                    input.HardwareButton = args.Button;
                    input.VPCButton = Helper.HardwareButtonToButtonName(input.HardwareButton);
                    input.Strokes = getStrokes(args);
                    dispatch(input);
                    return;
                }
            }
            else if (args.Type == DeviceInputEventType.Axis || args.Type == DeviceInputEventType.Rotation)
            {
                ushort value = (ushort)args.Value;
                // The threshold is 25% dead zone in the middle of the axis range.
                if (value < Keybinding.KeybindingConsts.AXIS_THRESHOLD_LOW || value > Keybinding.KeybindingConsts.AXIS_THRESHOLD_HIGH)
                {
                    input.Axis = args.Axis;
                    input.Strokes = getStrokes(args);
                    // dispatch runs inside the lock, so the user callback executes while _lock is
                    // held.
                    dispatch(input);
                }
            }
        }
    }

    /// <summary>
    /// Gets the input strokes from the device input event args
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private InputStroke[] getStrokes(DeviceInputEventArgs args)
    {
        InputStroke[] strokes = [ ];
        // First we get modifiers
        if (args.DeviceType == DeviceType.Gamepad)
        {

            var modifiers = getGamepadModifiers();
            strokes = new InputStroke[modifiers.Length + 1];

            for (int i = 0; i < modifiers.Length; i++)
            {
                var mod = new InputStroke();
                mod.Source = args.Source;
                mod.Type = DeviceType.Gamepad;
                mod.Modifier = true;
                mod.RawValue = modifiers[i];
                strokes[i] = mod;
            }
        } else {
            var modifiers = getKeyboardModifiers();
            strokes = new InputStroke[modifiers.Length + 1];
            
            for (int i = 0; i < modifiers.Length; i++)
            {
                var mod = new InputStroke();
                mod.Source = args.Source;
                mod.Type = DeviceType.Keyboard;
                mod.Modifier = true;
                mod.RawValue = modifiers[i];
                strokes[i] = mod;
            }
        }
        var buttonValue = new InputStroke();
        buttonValue.Source = args.Source;
        buttonValue.Type = args.DeviceType;
        buttonValue.EventType = args.Type;
        buttonValue.InputAxis = args.Axis;
        buttonValue.Direction = args.Direction;
        buttonValue.Modifier = false;
        // RawValue is always the button number, so for POV and axis events it is the factories'
        // default 0, and the direction or axis carries the meaning.
        buttonValue.RawValue = args.Button;
        strokes[strokes.Length - 1] = buttonValue;
        return strokes;
    }

    private int[] getKeyboardModifiers()
    {
        // The first detected keyboard that reports any held modifier wins; if none does, the
        // result is an empty array.
        foreach (var device in DeviceDetector.GetDetectedDevices())
        {
            if (device is IKeyboard board)
            {
                var mods = board.GetModifiers();
                if (mods.Length > 0) return mods;
            }
        }
        return [];
    }

    private int[] getGamepadModifiers()
    {
        foreach (var device in DeviceDetector.GetDetectedDevices())
        {
            if (device is IGamepad board)
            {
                var mods = board.GetModifiers();
                if (mods.Length > 0) return mods;
            }
        }
        return [];
    }

    private void dispatch(DeviceInput? input)
    {
        if (listenHandler == null) return;
        // Unhooking before the callback means each Listen delivers at most one input.
        DeviceDetector.RemoveInputHandler(inputHandler);

        if (input != null) listenHandler(input);

        // Clearing the handler makes any further dispatch a no-op because of the null check at the
        // top.
        listenHandler = null;
        listenInputType = DeviceInputEventType.Unknown;
        ListenChange?.Invoke(null, new DeviceInputListeningEventArgs { Listening = false });
        // Cancelling stops the timeout thread so it does not later fire CancelListen and a second
        // ListenChange.
        _cancellationTokenSource?.Cancel();
    }

    public void CancelListen()
    {
        lock (_lock)
        {
            // inputHandler stays registered with DeviceDetector after this, but it returns early
            // while listenHandler is null.
            listenHandler = null;
            listenInputType = DeviceInputEventType.Unknown;
        }
        ListenChange?.Invoke(null, new DeviceInputListeningEventArgs { Listening = false });
        _cancellationTokenSource?.Cancel();
    }

    public static void HandleUnknownInput(IDevice? source, string description)
    {
        // With no subscribers nothing is built; otherwise the device is passed as the event
        // sender.
        if (UnknownInputReceived == null) return;
        var args = new UnknownDeviceInputEventArgs
        {
            Description = description
        };
        UnknownInputReceived.Invoke(source, args);
    }
}
