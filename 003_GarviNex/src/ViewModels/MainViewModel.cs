/*
 * Holds the application's top-level UI state. It builds the child view models once, switches the
 * active view by name and writes the current profile to XML. A constructor given a real platform
 * replaces the static Instance with itself, and RequestView and the navigation setup work through
 * that Instance. Profile and keybinding-module events set CurrentProfile, which refreshes the save
 * text, the enabled flag and the binding workspace, and may start an automatic save. A save reads
 * the bindings back from the binding workspace's view models, so those must already show the
 * latest state when saveProfileXml runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using GarviNex.Repository.ViewModels;
using AlvoTro;
using AlvoTro.Device;
using AlvoTro.Navigation;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reactive;
using System.Threading.Tasks;

namespace GarviNex.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by RequestView only after ActiveView has changed, with the same args, whose
        /// Success is already true.
        /// </summary>
        public event MainViewChangedEventHandler? OnMainViewChanged;
        /// <summary>
        /// Folder used by CmdSave: an override set through OverrideDefaultPath wins, then the
        /// folder of the current profile's write path, then a "GarviNex" subfolder of the
        /// configured game folder; empty when none apply.
        /// </summary>
        private string defaultPath
        {
            get
            {
                if(!string.IsNullOrEmpty(overridePath))
                {
                    return overridePath;
                }

                if (Instance != null && Instance.CurrentProfile.HasWritePath())
                {
                    return Path.GetDirectoryName(Instance.CurrentProfile.GetWritePath())!;
                }

                if (!string.IsNullOrEmpty(_config!.Settings.StarCitizenFolder))
                {
                    return Path.Join(_config.Settings.StarCitizenFolder, "GarviNex");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Starts as a design-time instance whose constructor returns early. The constructor that
        /// gets a real platform then replaces it with itself, so from that point Instance points at
        /// the running view model.
        /// </summary>
        public static MainViewModel? Instance { get; private set; } = new MainViewModel(new EmptyPlatform());

        public IPlatform Platform
        {
            get => _platform;
        }

        // command when loading a custom profile.xml
        public ReactiveCommand<Unit, Unit> LoadProfileXmlCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveProfileXmlAsCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveProfileXmlCommand { get; set; }
        public ReactiveCommand<Unit, Unit> OpenDeviceImageConfig { get; }
        public ReactiveCommand<Unit, Unit> OpenAboutCommand { get; }

        /// <summary>
        /// Closes the main window only under a classic desktop lifetime. Under any other lifetime,
        /// or with no main window, the null-conditional calls make it do nothing.
        /// </summary>
        public ReactiveCommand<Unit, Unit> QuitCommand { get; } = ReactiveCommand.Create(() =>
        {
            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            lifetime?.MainWindow?.Close();
        });

        public Profile CurrentProfile
        {
            get => _currentProfile;
            set
            {
                // The save text and enabled state depend on the profile, so both change
                // notifications are raised even when the same profile is set again.
                this.RaiseAndSetIfChanged(ref _currentProfile, value);

                this.RaisePropertyChanged(nameof(SaveCommandText));
                this.RaisePropertyChanged(nameof(SaveCommandEnabled));

                // Keeps the binding workspace on the same profile. The field is null on the
                // design-time instance, hence the check.
                if (BindingWorkspace != null)
                {
                    BindingWorkspace.CurrentProfile = value;
                }
            }
        }

        public ConfirmDialogViewModel ConfirmDialog
        {
            get => _confirmDialog;
            set => this.RaiseAndSetIfChanged(ref _confirmDialog, value);
        }

        public BindingWorkspaceViewModel BindingWorkspace
        {
            get => bindingWorkspace;
            set => this.RaiseAndSetIfChanged(ref bindingWorkspace, value);
        }

        public AboutViewModel AboutViewModel
        {
            get => aboutViewModel;
            set => this.RaiseAndSetIfChanged(ref aboutViewModel, value);
        }

        public DeviceListViewModel DeviceListViewModel
        {
            get => _deviceListViewModel;
            set => this.RaiseAndSetIfChanged(ref _deviceListViewModel, value);
        }

        public DevicePanelViewModel DevicePanelViewModel
        {
            get => _devicePanelViewModel;
            set => this.RaiseAndSetIfChanged(ref _devicePanelViewModel, value);
        }

        public MainSettingsViewModel MainSettingsViewModel
        {
            get => mainSettings;
            set => this.RaiseAndSetIfChanged(ref mainSettings, value);
        }

        public NotificationGroupViewModel NotificationGroupViewModel
        {
            get => notificationGroupViewModel;
            set => this.RaiseAndSetIfChanged(ref notificationGroupViewModel, value);
        }

        public MainRepositoryViewModel MainRepositoryViewModel
        {
            get => mainRepositoryViewModel;
            set => this.RaiseAndSetIfChanged(ref mainRepositoryViewModel, value);
        }

        public NavigationLineViewModel NavigationLineViewModel
        {
            get => _navigationLineViewModel;
            set => this.RaiseAndSetIfChanged(ref _navigationLineViewModel, value);
        }

        public OverlayViewModel OverlayViewModel
        {
            get => _overlayViewModel;
            private set => this.RaiseAndSetIfChanged(ref _overlayViewModel, value);
        }

        public bool Ready
        {
            // Ready is computed, not stored, so the ProfileLoaded handler and Initialize raise its
            // change explicitly.
            get => _config != null && _config.Loaded;
        }

        public bool NotReady
        {
            get => !Ready;
        }

        public string NotReadyMessage
        {
            get => _platform.SystemMessage;
        }

        public ViewModelBase ActiveView
        {
            get => activeView;
            private set => this.RaiseAndSetIfChanged(ref activeView, value);
        }

        public string _SaveCommandText
        {
            get => "_Save " + Path.GetFileName(CurrentProfile.GetWritePath());
        }

        public string SaveCommandText
        {
            get
            {
                // A write path wins: for example, a write path ending in my.xml gives "_Save
                // my.xml". Without one, a named profile shows a file name from
                // ProfileNameToFilename, and otherwise the text is a plain "_Save". The underscore
                // marks the menu access key.
                if (CurrentProfile.HasWritePath())
                {
                    return "_Save " + Path.GetFileName(CurrentProfile.GetWritePath());
                }

                if (!string.IsNullOrEmpty(CurrentProfile.ProfileName))
                {
                    return "_Save " + Helper.ProfileNameToFilename(Profile.Instance.ProfileName);
                }

                return "_Save";
            }
        }

        public bool SaveCommandEnabled
        {
            // The default profile is never savable. Any other profile is savable with either a
            // name or a write path; for example, a named profile that has never been saved gives
            // true.
            get => CurrentProfile != null && !CurrentProfile.IsDefaultProfile && (!string.IsNullOrEmpty(CurrentProfile.ProfileName) || CurrentProfile.HasWritePath());
        }

        public MainViewModel(IPlatform platform) : base(platform)
        {
            // EmptyPlatform is used when the application is being designed, exit constructor since this information is not needed
            if (platform is EmptyPlatform)
            {
                // On the design-time instance, Instance, the child view models and every command
                // but QuitCommand are left unset.
                return;
            }

            // Set before RequestView and the navigation setup below, because both read Instance.
            Instance = this;

            _confirmDialog = new ConfirmDialogViewModel(platform);
            bindingWorkspace = new BindingWorkspaceViewModel(platform);
            aboutViewModel = new AboutViewModel(platform);
            _deviceListViewModel = new DeviceListViewModel(platform);
            _devicePanelViewModel = new DevicePanelViewModel(platform);
            mainSettings = new MainSettingsViewModel(platform);
            notificationGroupViewModel = new NotificationGroupViewModel(platform);
            mainRepositoryViewModel = new MainRepositoryViewModel(platform);
            NavigationLineViewModel = new NavigationLineViewModel(platform);
            OverlayViewModel = new OverlayViewModel(platform);

            // Opens the binding workspace first. RequestView needs Instance and the child view
            // models assigned above, so this call can't move above them.
            RequestView(this, new RequestViewChangeArgs(nameof(BindingWorkspaceViewModel)));
            initializeEventHandlers();

            LoadProfileXmlCommand = ReactiveCommand.Create(() =>
            {
                UIHelper.OpenFileDialog("Star citizen layout|*.xml", path =>
                {
                    // The dialog hands back the path on disk, so it is used as it is.
                    bindingWorkspace.LoadProfileXml(path);
                });
            });

            SaveProfileXmlAsCommand = ReactiveCommand.CreateFromTask(CmdSaveAs);
            SaveProfileXmlCommand = ReactiveCommand.CreateFromTask(CmdSave);

            OpenDeviceImageConfig = ReactiveCommand.Create(() =>
            {
                UIHelper.OpenFileDialog("XML Files|*.xml", filename =>
                {
                    // The path on disk is wrapped as a file URI because LoadDeviceFromFile takes a
                    // Uri.
                    MainDevice.LoadDeviceFromFile(new Uri(filename));
                });
            });

            OpenAboutCommand = ReactiveCommand.Create(() =>
            {
                // Set directly instead of through RequestView, so the navigator stack and
                // OnMainViewChanged are left as they were.
                ActiveView = AboutViewModel;
            });

            // Whenever MainDevice reports a loaded device, the binding workspace becomes the
            // active view, again without going through RequestView.
            MainDevice.DeviceLoaded += (o, a) =>
            {
                ActiveView = BindingWorkspace;
            };

            // Each of the three main views lists the other two as alternatives. For example,
            // BindingWorkspace gets DevicePanelViewModel and MainSettingsViewModel, which the
            // navigation line shows as alternative entries.
            var navTree = new Dictionary<INavigationItem, List<INavigationItem>>();
            var keybindNav = new List<INavigationItem>
            {
                Instance!.DevicePanelViewModel,
                Instance!.MainSettingsViewModel
            };
            var deviceNav = new List<INavigationItem>
            {
                Instance!.BindingWorkspace,
                Instance!.MainSettingsViewModel
            };
            var settingsNav = new List<INavigationItem>
             {
                Instance!.BindingWorkspace,
                Instance!.DevicePanelViewModel
             };

            navTree.Add(Instance!.BindingWorkspace, keybindNav);
            navTree.Add(Instance!.DevicePanelViewModel, deviceNav);
            navTree.Add(Instance!.MainSettingsViewModel, settingsNav);

            // Items are appended to each view's NavAltItems, so they come after any entries the
            // view already holds.
            foreach(var menu in navTree)
            {
                foreach(var item in menu.Value)
                {
                    menu.Key.NavAltItems.Add(item);
                }
            }
        }

        private void initializeEventHandlers()
        {
            Profile.ProfileLoaded += (object sender, ProfileEventArgs args) =>
            {
                // The configuration checks below only log. The view is not changed here, and
                // Ready/NotReady are raised whatever the configuration state.
                _platform.Debug($"New profile loaded. Triggering load chain", LogType.UIOperations, LogLevel.Info);
                CurrentProfile = (Profile)sender;
                _platform.Debug($"Updating view", LogType.UIOperations, LogLevel.Info);

                if(_config == null)
                {
                    _platform.Debug($"Configuration is null - cannot change view", LogType.UIOperations, LogLevel.Info);
                }else if(!_config.Loaded)
                {
                    _platform.Debug($"Config isn't loaded yet - cannot change view", LogType.UIOperations, LogLevel.Info);
                }

                this.RaisePropertyChanged(nameof(Ready));
                this.RaisePropertyChanged(nameof(NotReady));
            };

            _platform.SystemStatusMessageChanged += (sender, args) =>
            {
                this.RaisePropertyChanged(nameof(NotReadyMessage));
            };

            _platform.ModuleReady += (sender, args) =>
            {
                // Only a keybinding module is hooked. Its profile-change and rebind events drive
                // the save command and auto-save.
                if(args.Module is AlvoTro.Keybinding.KeybindingModule km)
                {
                    km.ProfileChanged += (o, s) =>
                    {
                        // Going through the CurrentProfile setter refreshes the save text, the
                        // enabled flag and the workspace's profile.
                        CurrentProfile = (Profile)o;

                        if (!string.IsNullOrEmpty(CurrentProfile.ProfileName) && !CurrentProfile.IsDefaultProfile)
                        {
                            // A named profile gets back the save command a default one dropped.
                            SaveProfileXmlCommand ??= ReactiveCommand.CreateFromTask(CmdSave);
                            this.RaisePropertyChanged(nameof(SaveProfileXmlCommand));
                            this.RaisePropertyChanged(nameof(SaveCommandText));
                            this.RaisePropertyChanged(nameof(SaveCommandEnabled));
                        }
                        else
                        {
                            // A default or unnamed profile gets no save command, and
                            // SaveCommandEnabled is raised so the UI follows.
                            SaveProfileXmlCommand = null!;
                            this.RaisePropertyChanged(nameof(SaveCommandEnabled));
                        }

                        // canAutoSave also requires IsChanged and a write path, so
                        // saveProfileXml's exception for a missing write path is not reached from
                        // here.
                        if (canAutoSave)
                        {
                            saveProfileXml();
                        }
                    };

                    km.ProfileRebindComplete += (o, s) =>
                    {
                        // Saved once the binding view models, which subscribe after this handler
                        // and are what saveProfileXml reads, show the change.
                        Dispatcher.UIThread.Post(() =>
                        {
                            if (canAutoSave)
                            {
                                saveProfileXml();
                            }
                        });
                    };
                }
            };

            // A double tap changes the profile too, and is saved as the bindings are.
            RebindControlViewModel.DoubleTapped += (o, s) =>
            {
                // Marking the profile as changed is what lets canAutoSave pass for the save that
                // follows.
                CurrentProfile.IsChanged = true;
                if (canAutoSave)
                {
                    saveProfileXml();
                }
            };
        }

        public void Initialize()
        {
            // Invoke runs synchronously on the UI thread, so Ready and NotReady listeners see the
            // change before Initialize returns.
            Dispatcher.UIThread.Invoke(() =>
            {
                this.RaisePropertyChanged(nameof(Ready));
                this.RaisePropertyChanged(nameof(NotReady));
            });
        }

        public static void RequestView(object? sender, RequestViewChangeArgs args)
        {
            if(Instance == null)
            {
                return;
            }

            // Rebuilt on each call from the current child view models. "MainSettingsView" and the
            // MainSettingsViewModel name both select the same view.
            var views = new Dictionary<string, ViewModelBase>()
            {
                { nameof(BindingWorkspaceViewModel), Instance.BindingWorkspace },
                { nameof(DeviceListViewModel), Instance.DeviceListViewModel },
                { nameof(DevicePanelViewModel), Instance.DevicePanelViewModel },
                { "AboutView", Instance.AboutViewModel },
                { "MainRepositoryView", Instance.MainRepositoryViewModel },
                { "MainSettingsView", Instance.MainSettingsViewModel },
                { nameof(MainSettingsViewModel), Instance.MainSettingsViewModel }
            };

            // An unknown name returns with args.Success left as it was, the active view unchanged
            // and no event raised.
            if (!views.ContainsKey(args.View))
            {
                return;
            }

            Instance!.ActiveView = views[args.View];
            args.Success = true;
            Instance.OnMainViewChanged?.Invoke(sender, args);

            // Navigation restarts at the selected view. The navigator is cleared and then holds
            // only that item; for example, requesting DevicePanelViewModel leaves a one-entry
            // stack.
            if(views[args.View] is INavigationItem navigationItem) {
                Instance._platform.Navigator.Clear();
                Instance._platform.Navigator.Push(navigationItem);
            }
        }

        public async Task CmdSave()
        {
            string dialogFolder;

            if (string.IsNullOrEmpty(defaultPath))
            {
                // Asks again while the chosen folder does not exist. An empty answer ends the loop
                // with an empty folder.
                do
                {
                    dialogFolder = await _platform.SelectFolderAsync("Select folder", null);

                    if (string.IsNullOrEmpty(dialogFolder))
                    {
                        break;
                    }
                } while (!Directory.Exists(dialogFolder));
            }
            else
            {
                dialogFolder = defaultPath;
            }

            // check path and select new one if none was loaded
            var name = Path.GetFileName(CurrentProfile.GetWritePath());

            // Builds a file name from the profile name only when no write path exists; with the
            // dialog cancelled the folder is empty, and SetWritePath ignores the bare file name.
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(CurrentProfile.ProfileName))
            {
                name = Helper.ProfileNameToFilename(CurrentProfile.ProfileName);
                CurrentProfile.SetWritePath(Path.Join(dialogFolder, name));
            }

            // Saves only with a write path, either the one already held or the one just set.
            // Otherwise the command ends with no save and no notification.
            if (CurrentProfile.HasWritePath())
            {
                saveProfileXml();
                _platform.Info($"Successfully saved profile {CurrentProfile.WritePath}", LogLevel.Release);
                NotifyUser.Success($"Successfully saved profile {name}");
            }
        }

        public async Task CmdSaveAs()
        {
            // A null, blank or non-.xml answer ends the command without saving. The extension
            // comparison is exact, so a name ending in ".XML" also stops here.
            string? newPath = await _platform.SaveFileAsync(PlatformFileTypeGroup.XmlFiles("Xml files"));

            if (newPath == null)
            {
                return;
            }

            newPath = newPath.Trim();

            if (string.IsNullOrEmpty(newPath))
            {
                return;
            }

            if (Path.GetExtension(newPath) != ".xml")
            {
                return;
            }

            // The chosen file becomes the profile's write path, so later Save commands and
            // auto-saves write to this file too.
            CurrentProfile.SetWritePath(newPath);
            CurrentProfile.QUAREBEXId = 0;
            saveProfileXml();

            _platform.Info($"Successfully saved profile as {Path.GetFileName(CurrentProfile.GetWritePath())}", LogLevel.Release);
            NotifyUser.Success($"Successfully saved profile {Path.GetFileName(CurrentProfile.GetWritePath())}");
        }

        public void SaveCurrentProfile()
        {
            // Goes straight to saveProfileXml, so a profile without a write path makes this throw.
            saveProfileXml();
        }

        private void saveProfileXml()
        {
            _platform.Debug("Save profile xml", LogType.UIOperations, LogLevel.Debug);
            // The saved data comes from the binding workspace's view models, not from the profile
            // object, so it matches what the UI shows.
            var profileSettings = bindingWorkspace.ProfilePanel.ProfileSettings;
            var profileBindings = bindingWorkspace.ProfilePanel.ProfileBindings;

            // CmdSave and canAutoSave both check for a write path before calling this, so they
            // don't reach the exception.
            if (!CurrentProfile.HasWritePath())
            {
                _platform.Debug("Current loaded profile is missing a write path", LogType.UIOperations, LogLevel.Debug);
                throw new Exception("Missing write path for profile");
            }

            var profileName = profileSettings.ProfileName;
            var deviceInstances = new List<DeviceInstance>();

            // Device instances are collected in the order the profile settings list their view
            // models.
            foreach(var dev in profileSettings.ProfileDevicesViewModels)
            {
                deviceInstances.Add(dev.DeviceInstance);
            }

            // Maps an action map name to its actions. Keys come from group names and from any
            // action whose ActionMap differs from its group's name.
            var bindingsGroups = new Dictionary<String, List<AlvoTro.SCXML.Action>>();

            foreach(var bindingsGroup in profileBindings.BindingsGroupViewModels)
            {
                var bindGroupName = bindingsGroup.Name;
                var actions = new List<AlvoTro.SCXML.Action>();

                foreach(var bindvm in bindingsGroup.ActionMappingViewModels)
                {
                    var action = new AlvoTro.SCXML.Action();
                    action.Name = bindvm.Action;
                    action.Rebinds = new List<Rebind>();

                    foreach (var bindingControlvm in bindvm.RebindControlViewModels)
                    {
                        var rebind = bindingControlvm.ActionRebind;
                        // Only DoubleTap becomes an activation mode: "double_tap" when it is set,
                        // otherwise an empty string.
                        rebind.ActivationMode = bindingControlvm.DoubleTap ? "double_tap" : ""; // hold_press [hold_release] tap double_tap double_tap_release

                        action.Rebinds.Add(rebind);
                    }

                    // A group can hold the actions of several maps with the same title; each
                    // action is saved under its own map.
                    if (bindvm.ActionMap != bindGroupName)
                    {
                        // TryAdd keeps an existing list, so actions of one map spread over several
                        // groups gather under one key. For example, two groups each holding a
                        // "spaceship_movement" action give that key two actions.
                        bindingsGroups.TryAdd(bindvm.ActionMap, new List<AlvoTro.SCXML.Action>());
                        bindingsGroups[bindvm.ActionMap].Add(action);
                        continue;
                    }

                    actions.Add(action);
                }

                // Actions whose map matches the group name are stored under the group name, and an
                // empty list is stored as well.
                bindingsGroups.Add(bindGroupName, actions);
            }

            try
            {
                _platform.Debug("Saving xml", LogType.UIOperations, LogLevel.Debug);
                CurrentProfile.SaveProfileXml(profileName, deviceInstances, bindingsGroups);
                _platform.Info($"Saved {CurrentProfile.WritePath}", LogLevel.Release);
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and then rethrown as UnhandledErrorException,
                // which carries only the original message.
                NotifyUser.Error("Could not save profile", ex);
                throw new UnhandledErrorException(ex.Message);
            }
        }

        public void OverrideDefaultPath(string newPath)
        {
            // A folder that does not exist is ignored, and any earlier override stays in place.
            if (Directory.Exists(newPath))
            {
                overridePath = newPath;
            }
        }

        public async Task<bool> Confirm(string message, string hint = "Confirm")
        {
            // Completes only when the confirm dialog returns the user's answer.
            return await ConfirmDialog.Show(message, hint);
        }

        public void ShowOverlay(ViewModelOverlayBase<ViewModelOverlayData> viewModel)
        {
            OverlayViewModel.Show(viewModel);
        }

        public void ExitOverlay(bool force = false)
        {
            OverlayViewModel.Exit(force);
        }

        #region privates
        /// <summary>
        /// Empty means no override, so defaultPath falls back to the profile's folder and then the
        /// game folder.
        /// </summary>
        private string overridePath { get; set; } = string.Empty;
        /// <summary>
        /// Starts as a new Profile, so the save text and enabled state have a profile to read
        /// before any profile is loaded.
        /// </summary>
        private Profile _currentProfile = new Profile();
        private ConfirmDialogViewModel _confirmDialog;
        private BindingWorkspaceViewModel bindingWorkspace;
        private AboutViewModel aboutViewModel;
        private DeviceListViewModel _deviceListViewModel;
        private DevicePanelViewModel _devicePanelViewModel;
        private MainSettingsViewModel mainSettings;
        private NotificationGroupViewModel notificationGroupViewModel;
        private MainRepositoryViewModel mainRepositoryViewModel;
        private NavigationLineViewModel _navigationLineViewModel;
        private OverlayViewModel _overlayViewModel;
        private ViewModelBase activeView;
        private bool canAutoSave
        {
            // Auto-save needs all three conditions: the setting turned on, unsaved changes and a
            // write path to save to.
            get => MainSettingsViewModel.Instance.AutoSaveProfile && CurrentProfile.IsChanged && CurrentProfile.HasWritePath();
        }
        #endregion
    }
}
