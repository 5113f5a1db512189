/*
 * Keybind change signature, passing plain EventArgs with no extra data.
 */
using System;

namespace AlvoTro.Keybinding
{
    public delegate void OnKeybindChanged(object sender, System.EventArgs args);
}
