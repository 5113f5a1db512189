/*
 * Presents one action of an action map with its current rebinds as a collection of
 * RebindControlViewModel items, and drives capturing a new input for it. FromAction fills in the
 * action data and installs a hover handler that passes the hovered input's suffix to HoverCallback
 * and switches the border brush. Setting CurrentProfile rebuilds the collection from the
 * keybinding module's profile manager. After that, the module's ProfileRebindComplete event adds,
 * replaces or removes items for this action. Bind checks profile, map and action, awaits one input
 * between RebindStarted and RebindCompleted, and writes the captured input to the profile.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using GarviNex.Views;
using DynamicData.Binding;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarviNex.ViewModels
{
    public class ActionMappingViewModel : ViewModelBase
    {
        /// <summary>
        /// A no-op default so the view can call it before FromAction assigns the real handler.
        /// </summary>
        public Action<object, Avalonia.Input.PointerEventArgs> HoverHandler = (a, b) => {
        };

        /// <summary>
        /// Receives the input suffix and true when the pointer enters or false when it leaves; a
        /// no-op until a consumer assigns it.
        /// </summary>
        public Action<string, bool> HoverCallback = (a, b) => {
        };

        public string ActionMap = "";

        /// <summary>
        /// Reset to false by the hover handler whenever the pointer leaves.
        /// </summary>
        public bool MouseDown = false;

        // Technically expecting the displayname, but will become the action
        private string action = "";
        public string Action {
            get => action;
            set => this.RaiseAndSetIfChanged(ref action, value);
        }

        /// <summary>
        /// Falls back from the bindable action's title to its description, then to the config's
        /// title lookup, then to "Unknown". A bindable action with an empty title and description
        /// "Fire" yields "Fire".
        /// </summary>
        public string ActionName {
            get {
                if (BindableAction != null && !string.IsNullOrEmpty(BindableAction.Title)) {
                    return BindableAction.Title;
                } else if (BindableAction != null && !string.IsNullOrEmpty(BindableAction.Description)) {
                    return BindableAction.Description;
                } else if (!string.IsNullOrEmpty(action)) {
                    return _config.ActionTitle(action);
                } else {
                    return "Unknown";
                }

            }
        }

        // Now we're getting the raw sc button mapping
        private string scButton = "";
        public string SCButton {
            get => scButton;
            set => this.RaiseAndSetIfChanged(ref scButton, value);
        }

        private ISolidColorBrush borderBrush = Brushes.Transparent;
        public ISolidColorBrush BorderBrush {
            get => borderBrush;
            set => this.RaiseAndSetIfChanged(ref borderBrush, value);
        }

        private List<Rebind> rebinds = new List<Rebind>();
        public List<Rebind> Rebinds {
            get => rebinds;
            set => this.RaiseAndSetIfChanged(ref rebinds, value);
        }

        private bool visible = true;
        public bool Visible {
            get => visible;
            set => this.RaiseAndSetIfChanged(ref visible, value);
        }

        public BindableAction BindableAction { get; private set; } = new BindableAction();

        private bool _isUnknownAction = false;
        public bool IsUnknownAction {
            get => _isUnknownAction;
            set => this.RaiseAndSetIfChanged(ref _isUnknownAction, value);
        }

        private Profile? _currentProfile = null;
        public Profile? CurrentProfile {
            get => _currentProfile;
            set {
                this.RaiseAndSetIfChanged(ref _currentProfile, value);
                // Runs on every assignment, even when the value is unchanged, because it sits
                // outside RaiseAndSetIfChanged.
                updateRebindControlViewModels();
            }
        }

        private void updateRebindControlViewModels()
        {
            // Cleared before the checks, so a null profile or a blank map or action leaves an
            // empty list rather than stale items.
            RebindControlViewModels.Clear();

            if (_currentProfile == null) return;

            if (string.IsNullOrWhiteSpace(ActionMap) || string.IsNullOrWhiteSpace(Action)) return;

            // Rebinds come from the profile manager, not from the Rebinds property that FromAction
            // sets.
            List<Rebind> rebinds = _keybindingModule.ProfileManager.GetRebinds(ActionMap, Action).ToList();

            foreach (Rebind rebind in rebinds)
            {
                RebindControlViewModel? vm = RebindControlViewModel.Construct(ActionMap, Action, rebind, _platform);

                // Construct can return null, and such rebinds are skipped.
                if (vm != null)
                    RebindControlViewModels.Add(vm);
            }
        }

        public ObservableCollection<RebindControlViewModel> RebindControlViewModels { get; } = new ObservableCollection<RebindControlViewModel>();

        public static ActionMappingViewModel FromAction(string actionMap, AlvoTro.SCXML.Action action, IPlatform platform)
        {
            ActionMappingViewModel viewModel = new ActionMappingViewModel(platform);

            viewModel.ActionMap = actionMap;
            viewModel.Action = action.Name;
            viewModel.Rebinds = action.Rebinds;
            viewModel.BindableAction = platform.Config.GetBindableActionFromName(action.Name);
            // True when the config has no bindable action under this name.
            viewModel.IsUnknownAction = viewModel.BindableAction == null;

            viewModel.HoverHandler = (a, b) =>
            {
                // Only a RebindControl with a data context updates SCButton; other senders reuse
                // the last stored value.
                if (a is RebindControl rebindControl && rebindControl.DataContext != null)
                {
                    // Pull the sc action from the VPC layer
                    RebindControlViewModel rebindControlModel = (RebindControlViewModel)rebindControl.DataContext;

                    viewModel.SCButton = rebindControlModel.ActionRebind.Input;
                }

                string stickyPedalButton = string.Empty;

                // Suffix from the first underscore on: "js1_button3" gives "_button3", and an
                // input without an underscore gives an empty string.
                int stickyPedalButtonStart = viewModel.SCButton.IndexOf("_");
                if (stickyPedalButtonStart != -1)
                {
                    stickyPedalButton = viewModel.SCButton.Substring(stickyPedalButtonStart, viewModel.SCButton.Length - stickyPedalButtonStart);
                }

                // Any event other than PointerEntered is treated as the pointer leaving.
                if (b.RoutedEvent?.Name == "PointerEntered")
                {
                    if (stickyPedalButton != null && viewModel.HoverCallback != null)
                    {
                        viewModel.HoverCallback(stickyPedalButton, true);
                    }
                    viewModel.BorderBrush = Brushes.Crimson;
                }
                else
                {
                    if (stickyPedalButton != null && viewModel.HoverCallback != null)
                    {
                        viewModel.HoverCallback(stickyPedalButton, false);
                    }
                    viewModel.BorderBrush = Brushes.Transparent;
                    viewModel.MouseDown = false;
                }
            };

            return viewModel;
        }

        public ActionMappingViewModel(IPlatform platform) : base(platform)
        {
            // If the module is already loaded it is hooked at once; otherwise the hook waits for
            // ModuleReady to report a KeybindingModule.
            KeybindingModule? keybindingModule = platform.GetModule<KeybindingModule>();

            if (keybindingModule != null)
            {
                SetKeybindingModule(keybindingModule);
            }
            else
            {
                platform.ModuleReady += (sender, args) => {
                    if (args.Module is KeybindingModule module)
                    {
                        SetKeybindingModule(module);
                    }
                };
            }
        }

        private KeybindingModule? _keybindingModule = null;

        private void SetKeybindingModule(KeybindingModule keybindingModule)
        {
            _keybindingModule = keybindingModule;
            _keybindingModule.ProfileRebindComplete += profileRebindCompleteEventHandler;
        }

        private void profileRebindCompleteEventHandler(object sender, ProfileRebindEventArgs args)
        {
            // Each instance subscribes to the same module event, so events for other actions or
            // maps are ignored.
            if (args.Action == Action && args.ActionMap == ActionMap)
            {
                if (args.Removed)
                {
                    // A removal is matched by input string, and only the first matching item is
                    // removed.
                    RebindControlViewModel? removedViewModel = RebindControlViewModels.Where(rebind => rebind.ActionRebind.Input == args.Rebind.Input).FirstOrDefault();

                    if (removedViewModel != null)
                    {
                        RebindControlViewModels.Remove(removedViewModel);
                    }
                }
                else
                {
                    // Additions go through Rebind, which replaces an item with the same type and
                    // instance or appends a new one.
                    Rebind(args.Rebind);
                }
            }
        }

        /// <summary>
        /// Each failed precondition logs an error and returns an unsuccessful result with no device
        /// input.
        /// </summary>
        public async Task<KeybindProcessResult> Bind()
        {
            if (CurrentProfile == null)
            {
                _platform.Error("Attempting to bind to profile, but profile is missing. Is a profile loaded?");
                return new KeybindProcessResult(false, null);
            }

            if (string.IsNullOrEmpty(ActionMap))
            {
                _platform.Error("Attempting to bind, but the actionmap is missing");
                return new KeybindProcessResult(false, null);
            }

            if (string.IsNullOrEmpty(Action))
            {
                _platform.Error("Attempting to bind, but the action is missing");
                return new KeybindProcessResult(false, null);
            }

            KeybindProcess bindProcess = new KeybindProcess(_platform.DeviceManager);
            // The lookup here passes both action and map to the localization service, while
            // FromAction looks up by name alone.
            BindableAction? bindableAction = _platform.Config.LocalizationService.GetBindableActionFromName(Action, ActionMap);

            if (bindableAction == null)
            {
                _platform.Error("Attempt to find bindable action for " + ActionMap + " - " + Action);
                return new KeybindProcessResult(false, null);
            }

            CancellationTokenSource bindCancellationTokenSource = new CancellationTokenSource();

            RebindStarted?.Invoke(this, new EventArgs());

            // Blocks while waiting for a single button/key press
            _platform.Debug("Listening for input on " + bindableAction.Title, LogType.Process);
            KeybindProcessResult result = await bindProcess.BindActionAsync(
                bindableAction,
                bindCancellationTokenSource,
                null
            );
            // Raised whether or not capture succeeded, before the result is checked.
            RebindCompleted?.Invoke(this, new EventArgs());

            if (!result.Success || result.DeviceInput == null)
            {
                _platform.Debug("Binding process for " + bindableAction.Name + " stopped", LogType.Process);
                return result;
            }

            // Only the device input's Setting is kept as the rebind's input.
            Rebind rebind = new Rebind() { Input = result.DeviceInput.Setting };

            CurrentProfile.SetRebind(ActionMap, Action, rebind);

            _platform.Debug("Added " + rebind.Input + " to profile on " + bindableAction.Title, LogType.Process);

            return result;
        }

        /// <summary>
        /// Replaces the first item that matches type and instance and is not marked removed,
        /// flagging it as new and non-default. Otherwise it constructs and appends a new item.
        /// </summary>
        public void Rebind(Rebind newRebind)
        {
            bool alreadyInCollection = false;

            foreach (RebindControlViewModel viewModel in RebindControlViewModels)
            {
                if (viewModel.ActionRebind.Type == newRebind.Type && viewModel.ActionRebind.Instance == newRebind.Instance && ! viewModel.IsRemoved)
                {
                    alreadyInCollection = true;
                    viewModel.ActionRebind = newRebind;
                    viewModel.IsDefault = false;
                    viewModel.IsNew = true;
                    break;
                }
            }

            if (! alreadyInCollection)
            {
                RebindControlViewModel? rebindControlViewModel = RebindControlViewModel.Construct(ActionMap, Action, newRebind, _platform);

                if (rebindControlViewModel != null)
                {
                    // A freshly added item counts as new only when it is not the default binding.
                    rebindControlViewModel.IsNew = ! rebindControlViewModel.IsDefault;
                    RebindControlViewModels.Add(rebindControlViewModel);
                }
            }
        }

        /// <summary>
        /// Raised just before Bind starts waiting for input and right after the wait ends.
        /// </summary>
        public event EventHandler? RebindStarted;
        public event EventHandler? RebindCompleted;
    }
}
