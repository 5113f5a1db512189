/*
 * A view model for one key binding shown as a control. It turns a Rebind into display text (the
 * stroke names joined with " + "), a device icon, a colour, a double-tap flag and the set of
 * actions that collide with it. The static factories return null for a rebind whose Value is
 * blank; otherwise they build an instance and call InitFromActionRebind. The keybinding module
 * comes from the platform straight away or later through ModuleReady, and from then on profile
 * rebind completions and collision detector events refresh the control. Removal edits the assigned
 * profile or the module's profile and then raises Removed, and Dispose detaches every
 * subscription.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;

namespace GarviNex.ViewModels
{
    public class RebindControlViewModel : ViewModelBase, IDisposable
    {
        #region Private Fields
        private ISolidColorBrush color = Brushes.Black;
        private string text = "";
        private int _size = 24;
        private bool doubleTap;
        private string classes = "";
        private string iconResource = "";
        private Rebind actionRebind;
        private bool isNew;
        private bool isDefault;
        private bool removed;
        /// <summary>
        /// Actions that share this rebind's input. A single entry does not count as a collision;
        /// two or more do.
        /// </summary>
        private HashSet<BindableAction> _collisions = new HashSet<BindableAction>();
        /// <summary>
        /// When null, Remove edits the keybinding module's profile instead, and
        /// profileChangedEventHandler ignores every event.
        /// </summary>
        private Profile _currentProfile;
        private string _actionMap = "";
        private string _action = "";
        private KeybindingModule _keybindingModule;
        #endregion

        public RebindControlViewModel(IPlatform platform) : base(platform)
        {
            // Both commands are disabled while the rebind is a default keybind, so defaults can be
            // neither removed nor switched to double tap.
            IObservable<bool> isNotDefault = this.WhenAnyValue(x => x.IsDefault, (x) => !x);
            RemoveCommand = ReactiveCommand.Create(() => { Remove(); }, isNotDefault);
            // The rebind keeps the mode too, so views rebuilt from the profile show it.
            DoubleTapCommand = ReactiveCommand.Create(() => { DoubleTap = !DoubleTap; actionRebind.ActivationMode = DoubleTap ? "double_tap" : ""; }, isNotDefault);

            // If the module is already loaded, the instance subscribes to it at once and never
            // listens to ModuleReady.
            KeybindingModule keybindingModule = _platform.GetModule<KeybindingModule>();
            if (keybindingModule != null)
            {
                SetKeybindingModule(keybindingModule);
                return;
            }

            // Kept in a field, so Dispose can detach it from the long-lived platform.
            _moduleReady = (object sender, ModuleReadyEventArgs args) =>
            {
                if (args.Module is KeybindingModule module)
                {
                    SetKeybindingModule(module);
                }
            };
            platform.ModuleReady += _moduleReady;
        }

        private ModuleReadyEventHandler? _moduleReady;

        #region Observables

        public event EventHandler Removed;

        /// <summary>
        /// Static, so every handler hears double-tap changes from every instance, with that
        /// instance as sender.
        /// </summary>
        public static event RebindEventHandler DoubleTapped;

        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> RemoveCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DoubleTapCommand { get; set; }

        #endregion

        #region Properties
        public ISolidColorBrush Color
        {
            get => color;
            set => this.RaiseAndSetIfChanged(ref color, value);
        }

        public string Text => text;

        public bool DoubleTap
        {
            get => doubleTap;
            set
            {
                this.RaiseAndSetIfChanged(ref doubleTap, value);
                this.RaisePropertyChanged(nameof(DoubleTapCommandHeader));
                // DoubleTapped fires on every set, including a set that leaves the value
                // unchanged.
                if(DoubleTapped != null)
                {
                    DoubleTapped(this, new RebindEventArgs(this));
                }
            }
        }

        public string DoubleTapCommandHeader => doubleTap ? "Remove double tap" : "Set double tap";

        /// <summary>
        /// Each icon flag matches one exact path set by InitFromActionRebind. The lightning
        /// fallback matches none of them, and a Construct icon matches only if it names the same
        /// file.
        /// </summary>
        public bool KeyboardIcon => iconResource == "Assets/keyboard-icon.png";

        public bool JoystickIcon => iconResource == "Assets/joystick-icon.png";
        public bool GamepadIcon => iconResource == "Assets/gamepad-icon.png";
        public bool MouseIcon => iconResource == "Assets/mouse-icon.png";
        public int Size
        {
            get => _size;
            set => this.RaiseAndSetIfChanged(ref _size, value);
        }

        public Rebind ActionRebind
        {
            get => actionRebind;
            // Assigning the property runs the full initialisation, which raises its own change
            // notifications.
            set => InitFromActionRebind(value);
        }

        public string Class
        {
            get => classes;
            set => this.RaiseAndSetIfChanged(ref classes, value);
        }

        /// <summary>
        /// The bitmap is fetched again on each read, from the current iconResource.
        /// </summary>
        public Bitmap Source => UIHelper.GetBitmap(iconResource);

        public bool IsNew
        {
            get => isNew;
            set => this.RaiseAndSetIfChanged(ref isNew, value);
        }

        public HashSet<BindableAction> Collisions
        {
            get => _collisions;
            set
            {
                this.RaiseAndSetIfChanged(ref _collisions, value);
                this.RaisePropertyChanged(nameof(HasCollision));
                this.RaisePropertyChanged(nameof(CollisionText));
            }
        }
        public bool HasCollision => Collisions.Count > 1;
        public string CollisionText => getCollisionText();

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                this.RaiseAndSetIfChanged(ref isDefault, value);
                this.RaisePropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// Default keybinds are dimmed to 0.6 opacity.
        /// </summary>
        public float Opacity => IsDefault ? 0.6f : 1f;

        public bool IsRemoved
        {
            get => removed;
            set
            {
                this.RaiseAndSetIfChanged(ref removed, value);
                this.RaisePropertyChanged(nameof(Visible));

            }
        }
        /// <summary>
        /// The control is hidden once removed, and also when the rebind yielded blank text.
        /// </summary>
        public bool Visible => !IsRemoved && !string.IsNullOrWhiteSpace(text);
        public Profile CurrentProfile
        {
            get => _currentProfile;
            set => this.RaiseAndSetIfChanged(ref _currentProfile, value);
        }


        public string ActionMap
        {
            get => _actionMap;
            set => this.RaiseAndSetIfChanged(ref _actionMap, value);

        }

        public string Action
        {
            get => _action;
            set => this.RaiseAndSetIfChanged(ref _action, value);
        }
        #endregion

        public void InitFromActionRebind(Rebind actionRebind)
        {
            // An equal rebind keeps the existing stored object. Every value below is still
            // recomputed from the argument.
            if (this.actionRebind == null || !this.actionRebind.Equals(actionRebind))
            {
                this.actionRebind = actionRebind;
            }
            iconResource = "";

            DeviceInput input = DeviceInput.FromRebind(actionRebind.Input);
            text = getText(input);

            switch (actionRebind.Type)
            {
                case InterfaceType.Joystick:
                    iconResource = "Assets/joystick-icon.png";
                    break;
                case InterfaceType.Keyboard:
                    iconResource = "Assets/keyboard-icon.png";
                    break;
                case InterfaceType.Gamepad:
                    iconResource = "Assets/gamepad-icon.png";
                    break;
                case InterfaceType.Mouse:
                    iconResource = "Assets/mouse-icon.png";
                    break;
                default:
                    iconResource = "Assets/lightning-icon.png";
                    Console.WriteLine("What type is this?? "+actionRebind.Type.ToString());
                    break;
            }
            color = UIHelper.GetColorFromActionRebind(actionRebind.Type, actionRebind.Instance);
            // Backing fields are written directly, without notifications, and the matching
            // notifications are raised together at the end.
            doubleTap = actionRebind.ActivationMode == "double_tap";

            // Goes through the property, so Opacity is notified as well.
            IsDefault = actionRebind.IsDefaultKeybind;

            // Collisions are computed only once the module is available, and the lookup uses
            // ActionMap and Action, so both must be set first. Construct does this in its
            // initializer before it calls this method.
            if(_keybindingModule != null)
            {
                // The set is refilled in place rather than replaced, so the Collisions setter
                // never runs and the dependent properties are notified by hand.
                Collisions.Clear();
                foreach (BindableAction bindableAction in _keybindingModule.RebindCollisionDetector.GetCollisions(actionRebind, ActionMap,   Action))
                {
                    Collisions.Add(bindableAction);
                }
                this.RaisePropertyChanged(nameof(HasCollision));
                this.RaisePropertyChanged(nameof(CollisionText));
            }
            this.RaisePropertyChanged(nameof(Text));
            this.RaisePropertyChanged(nameof(Source));
            this.RaisePropertyChanged(nameof(Color));
            this.RaisePropertyChanged(nameof(DoubleTap));
            this.RaisePropertyChanged(nameof(IsDefault));

        }
        public void InitFromBindableAction(BindableAction bindableAction)
        {
            // The action map is the action's group; an action read from the labels has none set,
            // so its group is looked up there.
            ActionMap = bindableAction.BindableGroup?.Name ?? _config?.LocalizationService.BindableGroups.FirstOrDefault(group => group.Actions.Contains(bindableAction))?.Name ?? "";
            Action = bindableAction.Name;
        }

        public static RebindControlViewModel FromActionRebind(Rebind actionRebind, IPlatform platform)
        {
            // A blank or whitespace Value yields null instead of a control, so callers must handle
            // null.
            if(string.IsNullOrEmpty(actionRebind.Value.Trim()))
            {
                return null;
            }
            RebindControlViewModel rebindControl = new RebindControlViewModel(platform)
            {
                IsDefault = actionRebind.IsDefaultKeybind
            };
            rebindControl.InitFromActionRebind(actionRebind);
            return rebindControl;
        }

        public static RebindControlViewModel Construct(string actionMap, string action, Rebind actionRebind, IPlatform platform)
        {
            if (string.IsNullOrEmpty(actionRebind.Value.Trim()))
            {
                return null;
            }
            RebindControlViewModel rebindControl = new RebindControlViewModel(platform)
            {
                IsDefault = actionRebind.IsDefaultKeybind,
                ActionMap = actionMap,
                Action = action,
            };

            rebindControl.InitFromActionRebind(actionRebind);
            return rebindControl;
        }
        /// <summary>
        /// Builds a fixed label with no Rebind behind it, so ActionRebind stays null and collision
        /// events are ignored. The icon name gets the "Assets/" prefix; for example
        /// "mouse-icon.png" becomes "Assets/mouse-icon.png", which makes MouseIcon true.
        /// </summary>
        public static RebindControlViewModel Construct(string text, ISolidColorBrush color, string iconResource, IPlatform platform)
        {
            return new RebindControlViewModel(platform)
            {
                text = text,
                color = color,
                iconResource = $"Assets/{iconResource}"
            };
        }

        public void Remove()
        {
            // Mirrors the commands' guard, so a direct call cannot remove a default keybind
            // either.
            if(IsDefault)
            {
                return;
            }
            // Only the backing field is written here, so no change notification is raised for
            // IsRemoved or Visible.
            removed = true;
            // With no profile assigned, the rebind is removed from the module's profile. If the
            // module is also missing, nothing is edited, but Removed is still raised.
            if(_currentProfile == null)
            {
                _keybindingModule?.Profile.RemoveRebind(ActionMap, Action, actionRebind);
            } else
            {
                _currentProfile?.RemoveRebind(ActionMap, Action, actionRebind);
            }
            Removed?.Invoke(this, new EventArgs());

        }

        public void SubscribeProfileChanges(Profile profile, string actionMap, string action)
        {
        }

        private string getText(DeviceInput deviceInput)
        {
            // Each stroke gives one name, looked up through its device type's converter, and an
            // unknown type gives "¤". Two strokes give "name1 + name2".
            string[] textParts = new string[deviceInput.Strokes.Length];
            int n = 0;
            foreach(var inputStroke in deviceInput.Strokes)
            {
                switch (inputStroke.Type)
                {
                    case DeviceType.Keyboard:
                        textParts[n] = _config.KeyboardBindingToName(inputStroke.StrokeValue);
                        break;
                    case DeviceType.Gamepad:
                        textParts[n] = _config.GamepadBindingToName(inputStroke.StrokeValue);
                        break;
                    case DeviceType.Mouse:
                        textParts[n] = _config.MouseBindingToName(inputStroke.StrokeValue);
                        break;
                    case DeviceType.Joystick:
                        textParts[n] = _config.JoystickBindingToName(inputStroke.StrokeValue);
                        break;
                    default:
                        textParts[n] = "¤";
                        break;
                }

                n++;
            }

            return string.Join(" + ", textParts);
        }

        private string getCollisionText()
        {
            // With fewer than two entries there is no collision, so the text is empty.
            if(Collisions.Count <= 1)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder("Collision between");
            foreach(BindableAction bindableAction in Collisions)
            {
                // The title is preferred and the name is the fallback when the title is blank. Two
                // colliding actions give "Collision between", then each name on its own line.
                string name = string.IsNullOrWhiteSpace(bindableAction.Title) ? bindableAction.Name : bindableAction.Title;
                sb.Append($"\n{name}");
            }

            return sb.ToString();
        }

        private void RebindCollisionEventHandler(object sender, RebindCollisionEventArgs args)
        {
            // Used for both detected and resolved events. The event applies only when its rebind's
            // Input equals this control's Input, and it then replaces the set with the affected
            // actions.
            if(ActionRebind != null && args.Rebind.Input == ActionRebind.Input)
            {
                Collisions.Clear();
                foreach (BindableAction action in args.AffectedBindableActions)
                {
                    Collisions.Add(action);
                }
                this.RaisePropertyChanged(nameof(HasCollision));
                this.RaisePropertyChanged(nameof(CollisionText));
            }
        }

        private void profileChangedEventHandler(object sender, ProfileRebindEventArgs args)
        {
            // Only non-removal completions on this control's own profile, for the same action map,
            // action and Prefix, refresh the control from the new rebind.
            if (_currentProfile != null && sender is Profile changedProfile && changedProfile == _currentProfile)
            {
                if (!args.Removed && args.ActionMap == _actionMap && args.Action == _action && args.Rebind.Prefix == actionRebind.Prefix)
                {
                    InitFromActionRebind(args.Rebind);
                }
            }
        }

        
        /// <summary>
        /// Each subscription made here is undone in Dispose.
        /// </summary>
        private void SetKeybindingModule(KeybindingModule keybindingModule)
        {
            _keybindingModule = keybindingModule;
            _keybindingModule.ProfileRebindComplete += profileChangedEventHandler;
            _keybindingModule.RebindCollisionDetector.CollisionDetected += RebindCollisionEventHandler;
            _keybindingModule.RebindCollisionDetector.CollisionResolved += RebindCollisionEventHandler;
        }

        /// <summary>
        /// Detaches from module and platform events and drops every Removed handler. The static
        /// DoubleTapped event is left untouched.
        /// </summary>
        public void Dispose()
        {
            // Removing a null or absent handler is a no-op, so this works whether or not the
            // handler was attached.
            _platform.ModuleReady -= _moduleReady;
            if (_keybindingModule != null)
            {
                _keybindingModule.ProfileRebindComplete -= profileChangedEventHandler;
                _keybindingModule.RebindCollisionDetector.CollisionDetected -= RebindCollisionEventHandler;
                _keybindingModule.RebindCollisionDetector.CollisionResolved -= RebindCollisionEventHandler;
            }

            // GetInvocationList returns a copy, so handlers can be removed while iterating over
            // it.
            foreach (EventHandler handler in Removed?.GetInvocationList() ?? [])
            {
                Removed -= handler;
            }
        }
    }
}
