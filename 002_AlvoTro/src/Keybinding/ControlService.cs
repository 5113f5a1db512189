/*
 * Holds a profile reference and exposes a KeybindingChanged event for subscribers.
 */
using AlvoTro.SCXML;
using AlvoTro.Platform;
using AlvoTro.Device;

namespace AlvoTro.Keybinding
{
    public class ControlService
    {
        private Profile _profile;

        // Event
        public event OnKeybindChanged? KeybindingChanged;
    }
}
