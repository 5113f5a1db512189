/*
 * Defines event arguments for profile changes: a setting that took a new value, a binding added,
 * removed or replaced for an action within an action map, and the outcome of a profile load or
 * save. Each class only stores the values it is given; the rebind arguments also reject blank
 * names.
 */
using System;
using System.Linq;

namespace AlvoTro.SCXML {
    public class ProfileChangedEventArgs : EventArgs {
        public string Setting;
        public object? Value;
        public ProfileChangedEventArgs(string setting, object? value) {
            Setting = setting;
            Value = value;
        }
    }

    public class ProfileRebindEventArgs : EventArgs {
        public bool Removed;
        public Rebind Rebind;
        /// <summary>
        /// Set only by the replacement constructor, so it stays null for an added or removed
        /// binding.
        /// </summary>
        public Rebind? From = null;
        public string ActionMap = "";
        public string Action = "";

        /// <summary>
        /// Records an added or removed binding, leaving From null. A blank or whitespace-only
        /// action map or action throws before any field is set.
        /// </summary>
        public ProfileRebindEventArgs(string actionMap, string action, Rebind rebind, bool removed) : base() {
            if (string.IsNullOrWhiteSpace(actionMap)) {
                throw new System.Exception("Cannot instantiate ProfileChangedEventArgs: ActionMap is empty");
            }
            if (string.IsNullOrWhiteSpace(action)) {
                throw new System.Exception("Cannot instantiate ProfileChangedEventArgs: Action is empty");
            }

            this.ActionMap = actionMap;
            this.Action = action;
            Removed = removed;
            this.Rebind = rebind;
        }

        /// <summary>
        /// Records a binding replaced by another; Removed stays false here.
        /// </summary>
        public ProfileRebindEventArgs(string actionMap, string action, Rebind rebind, Rebind from) : base() {
            if (string.IsNullOrWhiteSpace(actionMap)) {
                throw new System.Exception("Cannot instantiate ProfileChangedEventArgs: ActionMap is empty");
            }
            if (string.IsNullOrWhiteSpace(action)) {
                throw new System.Exception("Cannot instantiate ProfileChangedEventArgs: Action is empty");
            }

            this.ActionMap = actionMap;
            this.Action = action;
            this.Rebind = rebind;
            From = from;
        }
    }

    /// <summary>
    /// Outcome of a profile load or save, with the file it concerned.
    /// </summary>
    public class ProfileEventArgs : EventArgs {
        public bool Success { get; }
        public Operation Operation { get; }
        public string Filename { get; }

        /// <summary>
        /// Properties are get-only, so these values cannot change after construction.
        /// </summary>
        public ProfileEventArgs(bool success, Operation operation, string filename) {
            Success = success;
            Operation = operation;
            Filename = filename;
        }
    }
}
