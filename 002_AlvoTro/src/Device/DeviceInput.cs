/*
 * Holds one bound input as a device source plus an ordered list of strokes, and converts it to and
 * from a compact setting string. That string is a two-letter device prefix, the device instance,
 * an underscore, then stroke values joined by "+". FromRebind parses such a string, looks the
 * device up through DeviceDetector, and marks every stroke except the last as a modifier.
 * FromDeviceInputEventArgs builds an input from a live device event instead, taking its strokes
 * from InputStroke. Name joins the strokes for display, and VPCButton falls back to it.
 */
using System.Text;
using System.Xml.Serialization;
using AlvoTro.Keybinding;

namespace AlvoTro.Device;

public class DeviceInput
{
    /// <summary>
    /// Reads return the value set here, or the joined stroke text from Name while none is set.
    /// </summary>
    public string VPCButton { get => string.IsNullOrEmpty(name) ? Name : name; set => name = value; }
    public string SCButton { get; set; } = "";
    public int[] Modifiers { get; set; } = [];
    public InputStroke[] Strokes { get; set; } = [];



    private static CancellationTokenSource CancellationTokenSource = new();

 

    private string name = "";
    public string Name { get => getName(); }
    /// <summary>
    /// Holds the raw string given to FromRebind; Setting does not read it and rebuilds its text
    /// from Source and Strokes on each get.
    /// </summary>
    private string setting = "";
    /// <summary>
    /// When getting this, we produce a string representative of our DeviceInput's underlying data
    /// For example, a joystick button 17 on device 1 would have this setting:
    /// js1_17
    /// A keyboard shortcut, ctrl+shift+n would return
    /// kb1_29+42+49
    /// where each modifier key will be listed,
    /// followed by the button presssed
    /// </summary>
    public string Setting { get => getSetting(); }
    /// <summary>
    /// Only the member matching the event kind is filled by FromDeviceInputEventArgs; the other two
    /// keep their defaults.
    /// </summary>
    public int HardwareButton { get; set; }
    public DeviceInputAxis Axis { get; set; }
    public DeviceInputPOVDirection Direction { get; set; }
    public IDevice? Source { get; set; }

    public string getName()
    {
        // Uses each stroke's ToString, so two strokes give "A + B"; with no strokes the result is
        // empty, which VPCButton then returns as well.
        return string.Join(" + ", Strokes);
    }

    public string getSetting()
    {
        StringBuilder s = new StringBuilder();
        // A null Source and any type without its own case (such as Unknown) both fall to the
        // default branch and get the keyboard prefix "kb".
        switch (Source?.Type)
        {
            case DeviceType.Keyboard:
                s.Append("kb");
                break;
            case DeviceType.Gamepad:
                s.Append("gp");
                break;
            case DeviceType.Mouse:
                s.Append("mo");
                break;
            case DeviceType.Joystick:
                s.Append("js");
                break;
            default:
                s.Append("kb");
                break;
        }
        // With a null Source nothing is appended here, so a sourceless input with stroke 5 yields
        // "kb_5".
        s.Append(Source?.Instance);
        
        s.Append("_");
        // Only StrokeValue is written, so modifier flags are lost; a gamepad at instance 2 with
        // stroke values 3 and 5 gives "gp2_3+5".
        List<string> values = new List<string>(Strokes.Length);
        foreach (var stroke in Strokes)
        {
            values.Add(stroke.StrokeValue.ToString());
        }
        s.Append(string.Join("+", values));
        return s.ToString();
    }
    /// <summary>
    /// Returns a DeviceInput from the whatever XML string that was stored 
    /// </summary>
    /// <param name="rebind"></param>
    /// <returns></returns>
    public static DeviceInput FromRebind(string rebind)
    {
        // The object initializer can set the private field because this static method is inside
        // the class.
        DeviceInput input = new DeviceInput
        {
            setting = rebind
        };
        // Blank input returns an object with no Source and an empty Strokes array.
        if (String.IsNullOrWhiteSpace(rebind)) return input;

        // Parsing out the device type
        string dt = rebind.Substring(0, 2);
        int indexOfUnderscore = rebind.IndexOf("_");
        // The instance is the text between the two-letter prefix and the first underscore;
        // "js2_17" gives 2, while "js_17" has an empty span, fails to parse, and falls back to
        // instance 1.
        if (!Int32.TryParse(rebind.Substring(2, indexOfUnderscore - 2), out int instance))
        {
            instance = 1;
        }
        // An unrecognised prefix still performs a lookup, using DeviceType.Unknown.
        switch (dt)
        {
            case "kb":
                input.Source = DeviceDetector.GetDeviceInstance(DeviceType.Keyboard, instance);
                break;
            case "mo":
                input.Source = DeviceDetector.GetDeviceInstance(DeviceType.Mouse, instance);
                break;
            case "js":
                input.Source = DeviceDetector.GetDeviceInstance(DeviceType.Joystick, instance);
                break;
            case "gp":
                input.Source = DeviceDetector.GetDeviceInstance(DeviceType.Gamepad, instance);
                break;
            default:
                input.Source = DeviceDetector.GetDeviceInstance(DeviceType.Unknown, instance);
                break;
        }

        // Parsing stroke string values
        string[] sStrokes = rebind.Substring(indexOfUnderscore + 1).Split('+');
        List<string> cleanSStrokes = new List<string>();
        foreach(string s in sStrokes)
        {
            if (!String.IsNullOrWhiteSpace(s))
            {
                cleanSStrokes.Add(s);
            }
        }

        input.Strokes = new InputStroke[cleanSStrokes.Count];
        for (int i = 0; i < cleanSStrokes.Count; i++)
        {
            // Position decides modifier status; in "kb1_29+42+49" the first two strokes are
            // modifiers and 49, being last, is the pressed key.
            bool modifier = i < (cleanSStrokes.Count - 1);
            DeviceType deviceType = input.Source.Type;
            input.Strokes[i] = new InputStroke(input.Source, modifier, cleanSStrokes[i]);
            // A stroke that Helper recognises as a keyboard modifier is typed Keyboard even on a
            // joystick binding, so mixed keyboard-plus-joystick combos keep the right type per
            // stroke.
            if (Helper.IsKeyboardModifier(cleanSStrokes[i])) deviceType = DeviceType.Keyboard;
            input.Strokes[i].Type = deviceType;
        }
        return input;
    }
  

    public static DeviceInput? FromDeviceInputEventArgs(DeviceInputEventArgs args)
    {
        DeviceInput input = new DeviceInput();
        input.Source = args.Source;
        // A sourceless event produces null rather than a partial input.
        if (input.Source == null) return null;

        switch (args.DeviceType)
        {
            case DeviceType.Gamepad:
            case DeviceType.Joystick:
                switch (args.Type)
                {
                    case DeviceInputEventType.POV:
                        input.Direction = args.Direction;
                        break;
                    case DeviceInputEventType.Button:
                        input.HardwareButton = args.Button;
                        break;
                    case DeviceInputEventType.Axis:
                    case DeviceInputEventType.Rotation:
                        // The signed short is reinterpreted as unsigned, so -1 becomes 65535; the
                        // axis is recorded only when the value falls outside the low–high
                        // threshold band.
                        ushort value = (ushort)args.Value;
                        if (value < Keybinding.KeybindingConsts.AXIS_THRESHOLD_LOW || value > Keybinding.KeybindingConsts.AXIS_THRESHOLD_HIGH)
                        {
                            input.Axis = args.Axis;
                        }
                        break;
                    default:
                        break;
                }
                break;
            case DeviceType.Keyboard:
            case DeviceType.Mouse:
                switch (args.Type)
                {
                    case DeviceInputEventType.Button:
                        // For keyboard and mouse, releases leave HardwareButton at 0; only presses
                        // record the button.
                        if (args.Pressed)
                        {
                            input.HardwareButton = args.Button;
                            if (args.DeviceType == DeviceType.Mouse)
                            {
                                input.VPCButton = Helper.HardwareButtonToButtonName(input.HardwareButton);
                            }
                        }
                        break;
                    case DeviceInputEventType.Axis:
                        break;
                    case DeviceInputEventType.Rotation:
                        break;
                    case DeviceInputEventType.POV:
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
        // Strokes are taken from the event in every branch, including event kinds the switch
        // ignores.
        input.Strokes = InputStroke.GetStrokesFromDeviceInputEventArgs(args);
        return input;
    }

}
