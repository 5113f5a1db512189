/*
 * Event args for a rebind made from keybind search. They carry the processing result, the action
 * and group names and the rebind itself.
 */
using System;
using AlvoTro.SCXML;
using AlvoTro.Keybinding;

namespace GarviNex.ViewModels
{
    public class KeybindSearchViewModelRebindEventArgs : EventArgs
    {
        public KeybindSearchViewModelRebindEventArgs(KeybindProcessResult result)
        {
            Result = result;
        }

        public KeybindProcessResult Result { get; set; }
        /// <summary>
        /// The names default to empty strings, so handlers get "" rather than null when they are
        /// not set.
        /// </summary>
        public string ActionName { get; set; } = "";
        public string GroupName { get; set; } = "";
        public Rebind Rebind { get; set; }
    }
}
