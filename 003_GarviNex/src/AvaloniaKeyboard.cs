/*
 * Turns key presses and releases in the application's main window into button events for the
 * device layer. Monitor hooks the window's key and activation events, and each key is looked up in
 * a fixed table to get its button index. The six Ctrl, Shift and Alt keys are not reported on
 * their own; they are tracked in a shared dictionary, and the ones held go out as modifier indices
 * with every other key's event. Window activation marks all of them released. Dispose unhooks all
 * three window events, while Cancel unhooks only the two key events.
 */
using System;
using System.Collections.Generic;
using Avalonia.Input;
using GarviNex.Views;
using AlvoTro.Device;
using static Avalonia.Input.PhysicalKey;

namespace GarviNex;

public class AvaloniaKeyboard : IDevice, IKeyboard
{
    public int Instance { get; set; } = 1;
    private bool autoDetected = false;
    public string Name => "Keyboard";
    /// <summary>
    /// Fixed for the class, so every instance reports the same id, and Equals relies on that.
    /// </summary>
    public Guid HardwareId => Guid.Parse("615f819d-b299-49c8-b7f0-ac4630b72763");

    public string ProductId => "0000";
    public string VendorId => "0000";
    public DeviceType Type => DeviceType.Keyboard;
    public bool AutoDetected => autoDetected;
    public bool IsAlive => true;

    public event DeviceInputEvent InputReceived;

    public void Monitor()
    {
        var mainWindow = MainWindow.GetMainWindow();
        // Without a main window nothing is hooked, so no input events are ever raised.
        if (mainWindow is not null)
        {
            mainWindow.KeyDown += onKeyDown;
            mainWindow.KeyUp += onKeyUp;
            mainWindow.Activated += onActivated;
        }
    }

    /// <summary>
    /// Holds whether each modifier is down. Only these keys update state instead of raising events,
    /// and each also has an entry in key2idx so GetModifiers can turn it into an index.
    /// </summary>
    public Dictionary<PhysicalKey, bool> activeModifiers { get; } = new()
    {
        { PhysicalKey.ControlLeft, false }, { PhysicalKey.ShiftLeft, false },
        { PhysicalKey.AltLeft, false }, { PhysicalKey.ControlRight, false },
        { PhysicalKey.ShiftRight, false }, { PhysicalKey.AltRight, false }
    };

    /// <summary>
    /// Marks every modifier released whenever the window is activated, so a modifier released while
    /// the window was inactive does not stay marked as held.
    /// </summary>
    void onActivated(object sender, EventArgs args)
    {
        foreach (var (key, value) in activeModifiers)
            activeModifiers[key] = false;
    }

    public void Cancel()
    {
        var mainWindow = MainWindow.GetMainWindow();
        if (mainWindow is not null)
        {
            mainWindow.KeyDown -= onKeyDown;
            mainWindow.KeyUp -= onKeyUp;
        }
    }

    void onKeyDown(object sender, KeyEventArgs args)
    {
        var mainWindow = MainWindow.GetMainWindow();
        int idx = -1;
        // Modifier keys stop here and never raise InputReceived themselves, even though key2idx
        // lists them; they only appear inside other keys' modifier arrays.
        if (activeModifiers.ContainsKey(args.PhysicalKey))
        {
            activeModifiers[args.PhysicalKey] = true;
            return;
        }

        // A key missing from key2idx leaves idx at -1, so it is dropped without an event.
        if (key2idx.ContainsKey(args.PhysicalKey))
            idx = key2idx[args.PhysicalKey];

        if (idx != -1)
        {
            // Example: with ShiftLeft held, pressing A raises button 0, pressed, with modifiers
            // [57].
            int[] modifiers = GetModifiers();
            var inputArgs = KeyboardInputEventArgs.CreateButton(idx, true, this, modifiers);
            InputReceived?.Invoke(this, inputArgs);
        }
    }

    void onKeyUp(object sender, KeyEventArgs args)
    {
        var mainWindow = MainWindow.GetMainWindow();
        int idx = -1;
        // Releasing a modifier only clears its flag, so later key events stop carrying its index.
        if (activeModifiers.ContainsKey(args.PhysicalKey))
        {
            activeModifiers[args.PhysicalKey] = false;
            return;
        }

        if (key2idx.ContainsKey(args.PhysicalKey))
            idx = key2idx[args.PhysicalKey];

        if (idx != -1)
        {
            int[] modifiers = GetModifiers();
            var inputArgs = KeyboardInputEventArgs.CreateButton(idx, false, this, modifiers);
            InputReceived?.Invoke(this, inputArgs);
        }
    }

    /// <summary>
    /// Collects the key2idx index of each modifier marked held in activeModifiers. Returns an empty
    /// array when none are held, for example right after window activation.
    /// </summary>
    protected int[] GetModifiers()
    {
        List<int> modifiersActive = new();

        foreach (var (key, isActive) in activeModifiers)
        {
            if (isActive)
            {
                modifiersActive.Add(key2idx[key]);
            }
        }

        return modifiersActive.ToArray();
    }

    /// <summary>
    /// Exposes the protected method through the IKeyboard interface.
    /// </summary>
    int[] IKeyboard.GetModifiers() => GetModifiers();

    /// <summary>
    /// Equal means the same concrete class with the same HardwareId. Because that id is constant,
    /// any two AvaloniaKeyboard objects compare equal whatever their Instance values.
    /// </summary>
    public bool Equals(IDevice? other)
    {
        if (other is null)
        {
            return false;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return other.HardwareId == HardwareId;
    }

    public void Dispose()
    {
        var mainWindow = MainWindow.GetMainWindow();
        if (mainWindow is not null)
        {
            mainWindow.KeyDown -= onKeyDown;
            mainWindow.KeyUp -= onKeyUp;
            mainWindow.Activated -= onActivated;
        }
    }

    /// <summary>
    /// Maps each handled physical key to the button index sent in events and in modifier arrays.
    /// Keys not listed here produce no events.
    /// </summary>
    private static Dictionary<PhysicalKey, int> key2idx = new()
        {
            // Alphabet
            { A, 0 },
            { B, 1 },
            { C, 2 },
            { D, 3 },
            { E, 4 },
            { F, 5 },
            { G, 6 },
            { H, 7 },
            { I, 8 },
            { J, 9 },
            { K, 10 },
            { L, 11 },
            { M, 12 },
            { N, 13 },
            { O, 14 },
            { P, 15 },
            { Q, 16 },
            { R, 17 },
            { S, 18 },
            { T, 19 },
            { U, 20 },
            { V, 21 },
            { W, 22 },
            { X, 23 },
            { Y, 24 },
            { Z, 25 },
            
            // Functions
            { F1, 26 },
            { F2, 27 },
            { F3, 28 },
            { F4, 29 },
            { F5, 30 },
            { F6, 31 },
            { F7, 32 },
            { F8, 33 },
            { F9, 34 },
            { F10, 35 },
            { F11, 36 },
            { F12, 37 },
            
            // Numerals
            { NumLock, 38 },
            { NumPadDivide, 39 },
            { NumPadMultiply, 40 },
            { NumPadSubtract, 41 },
            { NumPadAdd, 42 },
            { NumPadEnter, 44 },
            { NumPad0, 45 },
            { NumPad1, 46 },
            { NumPad2, 47 },
            { NumPad3, 48 },
            { NumPad4, 49 },
            { NumPad5, 50 },
            { NumPad6, 51 },
            { NumPad7, 52 },
            { NumPad8, 53 },
            { NumPad9, 54 },
            
            { AltLeft, 55 },
            { AltRight, 56 },
            { ShiftLeft, 57 },
            { ShiftRight, 58 },
            { ControlLeft, 59 },
            { ControlRight, 60 },
            
            { Insert, 61 },
            { Home, 62 },
            { Delete, 63 },
            { End, 64 },
            { PageUp, 65 },
            { PageDown, 66 },
            { PrintScreen, 67 },
            { ScrollLock, 68 },
            { Pause, 69 },
            
            { ArrowUp, 70 },
            { ArrowDown, 71 },
            { ArrowLeft, 72 },
            { ArrowRight, 73 },
            
            { Escape, 74 },
            { Minus, 75 },
            { Equal, 77 },
            { Semicolon, 78 },
            { Quote, 79 },
            { Backspace, 80 },
            { Tab, 81 },
            { BracketLeft, 82 },
            { BracketRight, 83 },
            { Enter, 84 },
            { CapsLock, 85 },
            { Backslash, 87 },
            { Comma, 88 },
            { Period, 89 },
            { Slash, 90 },
            { Space, 91 },
            
            // Number row
            { Digit1, 92 },
            { Digit2, 93 },
            { Digit3, 94 },
            { Digit4, 95 },
            { Digit5, 96 },
            { Digit6, 97 },
            { Digit7, 98 },
            { Digit8, 99 },
            { Digit9, 100 },
            { Digit0, 101 },
            
            { NumPadDecimal, 102 },
            { IntlBackslash, 103 }
        };
}
