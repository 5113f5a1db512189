namespace AlvoTro
{
    /// <summary>
    /// Conversions between device input numbers and the game's binding tokens.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Game keyboard tokens by key index; the index order is that of
        /// DxKeyboard_deprecated.dx2idx (and AvaloniaKeyboard.key2idx), so 74 is escape.
        /// </summary>
        private static readonly string[] keyboardTokens = [
            "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m",
            "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z",
            "f1", "f2", "f3", "f4", "f5", "f6", "f7", "f8", "f9", "f10", "f11", "f12",
            "numlock", "np_divide", "np_multiply", "np_subtract", "np_add", "np_comma", "np_enter",
            "np_0", "np_1", "np_2", "np_3", "np_4", "np_5", "np_6", "np_7", "np_8", "np_9",
            "lalt", "ralt", "lshift", "rshift", "lctrl", "rctrl",
            "insert", "home", "delete", "end", "pgup", "pgdn", "print", "scrolllock", "pause",
            "up", "down", "left", "right", "escape",
            "minus", "underline", "equals", "semicolon", "apostrophe", "backspace", "tab",
            "lbracket", "rbracket", "enter", "capslock", "colon", "backslash", "comma", "period",
            "slash", "space",
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
            "np_period", "oem_102", "grave", "rwin", "lwin", "apps"
        ];

        /// <summary>
        /// "buttons12" (a lower-cased DirectInput offset name) gives 12.
        /// </summary>
        public static int DxButtonToHardwareButton(string offsetNameLower)
        {
            int.TryParse(offsetNameLower.Substring("buttons".Length), out int button);
            return button;
        }

        /// <summary>
        /// Key index 0-107 to the game's keyboard token; an index out of range gives "".
        /// </summary>
        public static string DxKeyboardKeyToSC(int keyIndex)
        {
            return keyIndex >= 0 && keyIndex < keyboardTokens.Length ? keyboardTokens[keyIndex] : "";
        }

        /// <summary>
        /// True for the tokens of the six modifier keys (indices 55-60).
        /// </summary>
        public static bool IsKeyboardModifier(string strokeToken)
        {
            return Array.IndexOf(keyboardTokens, strokeToken, 55, 6) != -1;
        }

        /// <summary>
        /// Zero-based mouse button index to its name, as InputStroke does: 0 gives "mouse1".
        /// </summary>
        public static string HardwareButtonToButtonName(int button)
        {
            return $"mouse{button + 1}";
        }

        /// <summary>
        /// Profile name to an .xml file name, without the characters a file name cannot hold.
        /// </summary>
        public static string ProfileNameToFilename(string profileName)
        {
            return string.Concat(profileName.Split(Path.GetInvalidFileNameChars())) + ".xml";
        }
    }
}
