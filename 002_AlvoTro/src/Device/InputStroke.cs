/*
 * Turns raw device input into named strokes, which are the strings used to name a key, button,
 * axis or hat. Setting RawValue picks a name from the device type, event type, axis and POV
 * direction already set on the stroke. GetStrokesFromDeviceInputEventArgs turns one input event
 * into an array. The modifiers held at that moment come first and the pressed input comes last.
 * Modifiers are read from keyboards for most devices and from gamepads for gamepad events. Each
 * stroke's Name and ToString return its StrokeValue.
 */
using AlvoTro.Device.Windows;
using System;

namespace AlvoTro.Device
{
    public class InputStroke
    {
        public IDevice Source { get; set; }
        public DeviceType Type { get; set; }

        public DeviceInputEventType EventType { get; set; }
        public DeviceInputAxis InputAxis { get; set; }
        public DeviceInputPOVDirection Direction { get; set; }
        public bool Modifier { get; set; }
        /// <summary>
        /// Write-only. The int is not stored. The setter turns it into StrokeValue using Type,
        /// EventType, InputAxis and Direction, so those must already hold their final values. A
        /// combination with no case leaves StrokeValue as it was: an unlisted Type, a gamepad axis
        /// or rotation other than X, Y or Z, or a joystick rotation other than X, Y or Z.
        /// </summary>
        public int RawValue
        {
            set
            {
                switch (Type)
                {
                    case DeviceType.Keyboard:
                        StrokeValue = Helper.DxKeyboardKeyToSC(value);
                        break;
                    case DeviceType.Mouse:
                        // Mouse buttons arrive zero-based, so value 0 becomes "mouse1".
                        StrokeValue = $"mouse{value + 1}";
                        break;
                    case DeviceType.Gamepad:
                        // For gamepads, axes and rotations are named by axis alone and POV events
                        // by direction alone, so value is ignored there. Any other event type
                        // names a button: index 3 becomes "button4".
                        switch (EventType)
                        {
                            case DeviceInputEventType.Axis:
                                switch (InputAxis)
                                {
                                    case DeviceInputAxis.X:
                                        StrokeValue = "x";
                                        break;
                                    case DeviceInputAxis.Y:
                                        StrokeValue = "y";
                                        break;
                                    case DeviceInputAxis.Z:
                                        StrokeValue = "z";
                                        break;
                                }
                                break;
                            case DeviceInputEventType.Rotation:
                                switch (InputAxis)
                                {
                                    case DeviceInputAxis.X:
                                        StrokeValue = "rotx";
                                        break;
                                    case DeviceInputAxis.Y:
                                        StrokeValue = "roty";
                                        break;
                                    case DeviceInputAxis.Z:
                                        StrokeValue = "rotz";
                                        break;
                                }
                                break;
                            case DeviceInputEventType.POV:
                                switch (Direction)
                                {
                                    case DeviceInputPOVDirection.Up:
                                        StrokeValue = "dpad_up";
                                        break;
                                    case DeviceInputPOVDirection.Right:
                                        StrokeValue = "dpad_right";
                                        break;
                                    case DeviceInputPOVDirection.Down:
                                        StrokeValue = "dpad_down";
                                        break;
                                    case DeviceInputPOVDirection.Left:
                                        StrokeValue = "dpad_left";
                                        break;
                                }
                                break;
                            default:
                                StrokeValue = $"button{value + 1}";
                                break;
                        }
                        break;
                    case DeviceType.Joystick:
                        switch (EventType)
                        {
                            case DeviceInputEventType.Axis:
                                switch (InputAxis)
                                {
                                    case DeviceInputAxis.X:
                                        StrokeValue = "x";
                                        break;
                                    case DeviceInputAxis.Y:
                                        StrokeValue = "y";
                                        break;
                                    case DeviceInputAxis.Z:
                                        StrokeValue = "z";
                                        break;
                                    // A joystick axis other than X, Y or Z, such as a slider, is
                                    // numbered from value: slider index 1 becomes "slider2".
                                    default:
                                        StrokeValue = $"slider{value + 1}";
                                        break;
                                }
                                break;
                            case DeviceInputEventType.Rotation:
                                switch (InputAxis)
                                {
                                    case DeviceInputAxis.X:
                                        StrokeValue = "rotx";
                                        break;
                                    case DeviceInputAxis.Y:
                                        StrokeValue = "roty";
                                        break;
                                    case DeviceInputAxis.Z:
                                        StrokeValue = "rotz";
                                        break;
                                }
                                break;
                            case DeviceInputEventType.POV:
                                // Unlike gamepad POVs, joystick hats keep their number, counted
                                // from one. Hat 0 pushed up becomes "hat1_up".
                                switch (Direction)
                                {
                                    case DeviceInputPOVDirection.Up:
                                        StrokeValue = $"hat{value + 1}_up";
                                        break;
                                    case DeviceInputPOVDirection.Right:
                                        StrokeValue = $"hat{value + 1}_right";
                                        break;
                                    case DeviceInputPOVDirection.Down:
                                        StrokeValue = $"hat{value + 1}_down";
                                        break;
                                    case DeviceInputPOVDirection.Left:
                                        StrokeValue = $"hat{value + 1}_left";
                                        break;
                                }
                                break;
                            default:
                                StrokeValue = $"button{value + 1}";
                                break;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Starts empty, so a stroke whose RawValue matched no case has an empty name.
        /// </summary>
        private string strokeValues = string.Empty;
        public string StrokeValue { get => strokeValues; 
            set
            {
                strokeValues = value;
            }
        }
        /// <summary>
        /// When Type holds the enum's zero value, the source device's type is used instead, and
        /// Source must then be set. Each of the four known device types returns StrokeValue. Any
        /// other type returns an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                switch (Type == 0 ? Source.Type : Type)
                {
                    case DeviceType.Keyboard:
                        return StrokeValue;
                    case DeviceType.Gamepad:
                        return StrokeValue;
                    case DeviceType.Mouse:
                        return StrokeValue;
                    case DeviceType.Joystick:
                        return StrokeValue;
                    default:
                        return "";
                }
            }
        }

        public InputStroke()
        {

        }

        /// <summary>
        /// Type is copied only when a source is given. With a null source it stays at its default,
        /// and Name then falls back to Source.Type.
        /// </summary>
        public InputStroke(IDevice source, bool modifier, string value)
        {
            if (source != null)
            {
                Type = source.Type;
            }
            Source = source;
            Modifier = modifier;
            StrokeValue = value;
        }
        /// <summary>
        /// Type is taken from the source before RawValue is assigned, so the setter runs the branch
        /// for that device. EventType, InputAxis and Direction are left at their defaults.
        /// </summary>
        public InputStroke(IDevice source, bool modifier, int value)
        {
            if (source != null)
            {
                Type = source.Type;
            }
            Source = source;
            Modifier = modifier;
            RawValue = value;
        }

        /// <summary>
        /// The returned array is never empty. The last element is always the event's own stroke,
        /// with Modifier false. Every earlier element is a held modifier, flagged Modifier true.
        /// Modifier strokes are typed as Gamepad or Keyboard whatever args.DeviceType is, and share
        /// the event's Source.
        /// </summary>
        public static InputStroke[] GetStrokesFromDeviceInputEventArgs(DeviceInputEventArgs args)
        {
            // Both branches below replace this one-element array with one sized for the modifiers
            // plus the event.
            InputStroke[] inputStrokes = new InputStroke[1];

            if (args.DeviceType == DeviceType.Gamepad)
            {
                // Taken from the first detected gamepad that reports any held modifier. A
                // DxGamepad holding both modifier buttons gives two entries, so the array has
                // three strokes.
                int[] modifiers = getGamepadModifiers();
                inputStrokes = new InputStroke[modifiers.Length + 1];
                for (int i = 0; i < modifiers.Length; i++)
                {
                    InputStroke modifierStroke = new InputStroke();
                    modifierStroke.Source = args.Source;
                    modifierStroke.Type = DeviceType.Gamepad;
                    modifierStroke.Modifier = true;
                    modifierStroke.RawValue = modifiers[i];
                    inputStrokes[i] = modifierStroke;
                }
            }
            else
            {
                // A key event carries the modifiers held at its press, which may be up by now.
                int[] modifiers = args is KeyboardInputEventArgs keyboardArgs ? keyboardArgs.Modifiers : getKeyboardModifiers();
                inputStrokes = new InputStroke[modifiers.Length + 1];
                for (int i = 0; i < modifiers.Length; i++)
                {
                    // Type is set before RawValue so the setter names the modifier with the
                    // keyboard branch.
                    InputStroke modifierStroke = new InputStroke();
                    modifierStroke.Source = args.Source;
                    modifierStroke.Type = DeviceType.Keyboard;
                    modifierStroke.Modifier = true;
                    modifierStroke.RawValue = modifiers[i];
                    inputStrokes[i] = modifierStroke;
                }
            }
            // Object initializers assign in the order written, so RawValue, listed last, sees the
            // type, event type, axis and direction. args.Button carries the button index, slider
            // number or hat number.
            InputStroke? inStroke = new InputStroke()
            {
                Source = args.Source,
                Type = args.DeviceType,
                EventType = args.Type,
                InputAxis = args.Axis,
                Direction = args.Direction,
                Modifier = false,
                RawValue = args.Button
            };
            inputStrokes[inputStrokes.Length - 1] = inStroke;
            return inputStrokes;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns the modifiers of the first detected keyboard that has any held at the time of
        /// the call. Returns an empty array when none do or no keyboard is detected.
        /// </summary>
        private static int[] getKeyboardModifiers()
        {
            foreach (var device in DeviceDetector.GetDetectedDevices())
            {
                if (device is IKeyboard) { 
                    int[] mods = ((IKeyboard)device).GetModifiers();
                    if(mods.Length > 0) { return mods; }
                }
            }
            return new int[0];
        }

        /// <summary>
        /// Same search as the keyboard version, over gamepads. For a DxGamepad the values are 4 and
        /// 5.
        /// </summary>
        private static int[] getGamepadModifiers()
        {
            foreach (var device in DeviceDetector.GetDetectedDevices())
            {
                if (device is IGamepad)
                {
                    int[] mods = ((IGamepad)device).GetModifiers();
                    if (mods.Length > 0) { return mods; }
                }
            }
            return new int[0];
        }

    }
}
