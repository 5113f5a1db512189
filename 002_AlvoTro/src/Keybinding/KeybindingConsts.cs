/*
 * Keeps the keybinding timing and axis constants together with lookups between text, InterfaceType
 * and DeviceType. Both text parsers lower-case their input before comparing it with the KEYBOARD,
 * MOUSE, JOYSTICK and GAMEPAD partials, so "Joystick" and "JOYSTICK" parse alike, and a null
 * string throws from ToLower. DeviceType has an All value that InterfaceType lacks, so "all"
 * parses to DeviceType.All but to InterfaceType.Unknown.
 */
using AlvoTro.Device;
using AlvoTro.SCXML;

namespace AlvoTro.Keybinding
{
    public struct KeybindingConsts
    {
        public const int KEYBIND_LISTENING_DELAY_MSEC = 50;
        public const int TIMEOUT_MSEC = 5000;
        public const float AXIS_THRESHOLD = 0.25f;
        public const float AXIS_THRESHOLD_HIGH = 40958.75f;
        public const float AXIS_THRESHOLD_LOW = 24575.25f;

        // interface detection partials
        public const string KEYBOARD = "keyboard";
        public const string MOUSE = "mouse";
        public const string JOYSTICK = "joystick";
        public const string GAMEPAD = "gamepad";
        /// <summary>
        /// Only ParseDeviceType recognises this partial; ParseInterfaceType returns Unknown for it.
        /// </summary>
        public const string ALL_DEVICES = "all";

        public static InterfaceType ParseInterfaceType(string text) 
        {
            switch (text.ToLower())
            {
                case KEYBOARD: return InterfaceType.Keyboard;
                case MOUSE: return InterfaceType.Mouse;
                case JOYSTICK: return InterfaceType.Joystick;
                case GAMEPAD: return InterfaceType.Gamepad;
            }
            return InterfaceType.Unknown; 
        }

        public static DeviceType ParseDeviceType(string text)
        {
            switch (text.ToLower())
            {
                case KEYBOARD: return DeviceType.Keyboard;
                case MOUSE: return DeviceType.Mouse;
                case JOYSTICK: return DeviceType.Joystick;
                case GAMEPAD: return DeviceType.Gamepad;
                case ALL_DEVICES: return DeviceType.All;
            }
            return DeviceType.Unknown;
        }

        public static DeviceType ConvertInterfaceType(InterfaceType interfaceType)
        {
            switch(interfaceType)
            {
                case InterfaceType.Keyboard: return DeviceType.Keyboard;
                case InterfaceType.Mouse: return DeviceType.Mouse;
                case InterfaceType.Joystick: return DeviceType.Joystick;
                case InterfaceType.Gamepad: return DeviceType.Gamepad;
            }
            return DeviceType.Unknown;
        }

        /// <summary>
        /// The parameter is a DeviceType despite its name. All and Unknown both map to
        /// InterfaceType.Unknown, so converting DeviceType to InterfaceType and back is lossless
        /// only for the four concrete kinds.
        /// </summary>
        public static InterfaceType ConvertDeviceType(DeviceType interfaceType)
        {
            switch (interfaceType)
            {
                case DeviceType.Keyboard: return InterfaceType.Keyboard;
                case DeviceType.Mouse: return InterfaceType.Mouse;
                case DeviceType.Joystick: return InterfaceType.Joystick;
                case DeviceType.Gamepad: return InterfaceType.Gamepad;
            }
            return InterfaceType.Unknown;
        }
    }
}
