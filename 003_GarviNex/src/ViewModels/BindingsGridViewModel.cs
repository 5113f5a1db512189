/*
 * Builds the keybinding grid: one column for each device of the current profile and one row for
 * each bindable action, grouped by bindable group, with each cell holding the rebinds of that
 * action on that device. Setting CurrentProfile collects and sorts the profile's devices, then
 * rebuilds the header columns and the rows, while setting ActionFilter or KeybindSearchOverlayData
 * rebuilds only the rows. A cell's Bind hands the cell back to the grid, which shows an overlay,
 * listens for input on the cell's device and writes the result into the profile. Cells also listen
 * to the keybinding module's ProfileRebindComplete and update their own rebinds when the action
 * map, action and device column match. Cell column numbers and GetColumnIndex both index the same
 * sorted _devices list, so that list must be rebuilt before any cell is created.
 */
using Avalonia.Media;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarviNex.ViewModels
{
    public class BindingsGridViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised once the input listening in Bind has ended and its overlay has closed, whether or
        /// not any input was captured, and before the profile is changed.
        /// </summary>
        public event EventHandler? RebindCompleted;
        public event EventHandler? RebindStarted;
        /// <summary>
        /// Header of the grid: Text labels the action-name column, and Columns is cleared and
        /// refilled by createGridHeader for each profile.
        /// </summary>
        public class GridHeader
        {
            public string Text { get; set; } = "";
            // Observed, so the view's header follows the device columns of each profile.
            public ObservableCollection<GridHeaderColumn> Columns { get; set; } = new ObservableCollection<GridHeaderColumn>();
        }
        /// <summary>
        /// One header entry for a device, carrying a header control built from the device's type,
        /// instance number, colour and icon.
        /// </summary>
        public class GridHeaderColumn
        {
            public string Text { get; set; } = "";
            public bool Detected { get; set; } = false;
            public IDevice? Device { get; set; } = null;
            public RebindControlViewModel? RebindControlViewModel { get; set; }
            public GridHeaderColumn(IDevice device, RebindControlViewModel rebindControlViewModel)
            {
                this.Device = device;
                RebindControlViewModel = rebindControlViewModel;
            }
        }
        /// <summary>
        /// Rows of one bindable group. createGridRows only adds a group to Groups when at least one
        /// of its rows passed the filters.
        /// </summary>
        public class GridGroup
        {
            public string GroupName { get; set; } = "";
            public ObservableCollection<GridRow> Rows { get; } = new ObservableCollection<GridRow>();
            /// <summary>
            /// Counted from Rows on each read, with no change notification of its own.
            /// </summary>
            public int RowCount { get { return Rows.Count; } }
        }
        /// <summary>
        /// Cells are added in device-column order, so Cells[i] is the cell for _devices[i].
        /// </summary>
        public class GridRow
        {
            public string ActionName { get; set; } = "";
            public List<GridCell> Cells { get; set; } = new List<GridCell>();
        }
        /// <summary>
        /// One action on one device column. It raises change notifications for its derived
        /// properties whenever its rebinds change, and it must be disposed to detach from the
        /// keybinding module.
        /// </summary>
        public class GridCell : ReactiveObject, IDisposable
        {
            private BindingsGridViewModel _bindingsGridViewModel;
            public string ActionMap { get; set; } = "";
            public string Action { get; set; } = "";
            /// <summary>
            /// A new list is built on each read, concatenating each rebind's collisions in Rebinds
            /// order, so HasCollision is true as soon as any single rebind has a collision.
            /// </summary>
            public List<BindableAction> Collisions
            {
                get
                {
                    List<BindableAction> output = new();
                    foreach (var rebind in Rebinds)
                    {
                        output.AddRange(rebind.Collisions);
                    }
                    return output;
                }
            }
            public bool HasCollision
            {
                get
                {
                    return Collisions.Count > 0;
                }
            }
            /// <summary>
            /// Joins each rebind's CollisionText with newlines, giving one entry per rebind in
            /// Rebinds order.
            /// </summary>
            public string CollisionText
            {
                get
                {
                    return String.Join("\n", Rebinds.Select(rcvm => rcvm.CollisionText).ToList());
                }
            }
            public ObservableCollection<RebindControlViewModel> Rebinds { get; private set; } = new ObservableCollection<RebindControlViewModel>();
            /// <summary>
            /// Joins each rebind's text with ", ", so rebinds with texts "A" and "B" give "A, B"
            /// and an empty Rebinds gives "".
            /// </summary>
            public string Text
            {
                get
                {
                    return String.Join(", ", Rebinds.Select(rcvm => rcvm.Text).ToList());
                }
            }
            /// <summary>
            /// Index into the grid's _devices list, which is the column this cell sits in and the
            /// value compared against GetColumnIndex in the rebind handler.
            /// </summary>
            public int DeviceColumn = -1;
            private KeybindingModule? keybindingModule;

            /// <summary>
            /// Subscribes to the keybinding module's ProfileRebindComplete, so the module keeps a
            /// reference to this cell until Dispose unsubscribes it.
            /// </summary>
            public GridCell(BindingsGridViewModel bindingsGridViewModel, int deviceColumn, string actionMap, string action)
            {
                this._bindingsGridViewModel = bindingsGridViewModel;
                // The module is looked up once here, and if it is null the cell never receives
                // rebind events.
                this.keybindingModule = this._bindingsGridViewModel._platform.GetModule<KeybindingModule>();
                this.DeviceColumn = deviceColumn;
                this.ActionMap = actionMap;
                this.Action = action;

                if (this.keybindingModule != null)
                {
                    this.keybindingModule.ProfileRebindComplete += profileRebindCompleteEventHandler;
                }

                // Each added rebind control gets a PropertyChanged handler, so later edits to it
                // also refresh the cell. Any add, remove or clear then refreshes the four derived
                // properties.
                this.Rebinds.CollectionChanged += delegate (object? sender, NotifyCollectionChangedEventArgs args)
                {
                    if (args.NewItems != null)
                    {
                        foreach (object? item in args.NewItems)
                        {
                            ((RebindControlViewModel)item).PropertyChanged += delegate (object? sender, System.ComponentModel.PropertyChangedEventArgs e)
                            {
                                // Only these two property names refresh the cell, and other
                                // property changes on a rebind control leave the cell's derived
                                // values unchanged.
                                if (e.PropertyName == "ActionRebind" || e.PropertyName == "CollisionText")
                                {
                                    this.RaisePropertyChanged(nameof(Text));
                                    this.RaisePropertyChanged(nameof(Collisions));
                                    this.RaisePropertyChanged(nameof(CollisionText));
                                    this.RaisePropertyChanged(nameof(HasCollision));
                                }
                            };
                        }
                    }

                    this.RaisePropertyChanged(nameof(Text));
                    this.RaisePropertyChanged(nameof(Collisions));
                    this.RaisePropertyChanged(nameof(CollisionText));
                    this.RaisePropertyChanged(nameof(HasCollision));
                };
            }

            /// <summary>
            /// Delegates to the grid, which owns the device list and the current profile needed for
            /// the binding.
            /// </summary>
            public async Task Bind()
            {
                await _bindingsGridViewModel.Bind(this);
            }

            private void profileRebindCompleteEventHandler(object sender, ProfileRebindEventArgs args)
            {
                // A cell reacts only when the action map and action match and the rebind's device
                // maps to this column. A rebind whose device is not in _devices gives -1 and
                // matches no cell.
                if (args.ActionMap == this.ActionMap && args.Action == this.Action && DeviceColumn == _bindingsGridViewModel.GetColumnIndex(args.Rebind))
                {
                    if (args.Removed)
                    {
                        // A removal is matched on Input alone, and only the first match is
                        // removed. If no rebind matches, the cell is left as it is.
                        RebindControlViewModel? existingRebind = this.Rebinds.Where(rebind => rebind.ActionRebind.Input == args.Rebind.Input).FirstOrDefault();
                        if (existingRebind != null) this.Rebinds.Remove(existingRebind);
                    }
                    else
                    {
                        this.Rebind(args.Rebind);
                    }
                }
            }

            /// <summary>
            /// An existing rebind that is not removed and has the same Type and Instance is
            /// replaced in place and marked new and non-default. Otherwise a new control is
            /// appended. For example, a new keyboard-instance-1 rebind replaces the existing
            /// keyboard-1 rebind, but a mouse-1 rebind is added next to it.
            /// </summary>
            public void Rebind(Rebind newRebind)
            {
                bool done = false;

                foreach (var existingRebind in this.Rebinds)
                {
                    if (existingRebind.ActionRebind.Type == newRebind.Type && existingRebind.ActionRebind.Instance == newRebind.Instance && !existingRebind.IsRemoved)
                    {
                        done = true;
                        existingRebind.ActionRebind = newRebind;
                        existingRebind.IsDefault = false;
                        existingRebind.IsNew = true;
                        break;
                    }
                }

                if (!done)
                {
                    // Construct can return null, and in that case the rebind is dropped without
                    // being shown.
                    RebindControlViewModel? rebind = RebindControlViewModel.Construct(this.ActionMap, this.Action, newRebind, _bindingsGridViewModel._platform);
                    if (rebind != null)
                    {
                        // A newly added control is flagged new only when it is not a default
                        // binding.
                        rebind.IsNew = !rebind.IsDefault;
                        this.Rebinds.Add(rebind);
                    }
                }
                else
                {
                    // Replacing in place does not raise CollectionChanged, so the derived
                    // properties are refreshed here. The add path is refreshed by the collection
                    // handler instead.
                    this.RaisePropertyChanged(nameof(Text));
                    this.RaisePropertyChanged(nameof(Collisions));
                    this.RaisePropertyChanged(nameof(CollisionText));
                    this.RaisePropertyChanged(nameof(HasCollision));
                }
            }

            /// <summary>
            /// Detaches from the module and disposes each rebind control. The Rebinds collection
            /// itself keeps its items.
            /// </summary>
            public void Dispose()
            {
                if (this.keybindingModule != null)
                {
                    this.keybindingModule.ProfileRebindComplete -= profileRebindCompleteEventHandler;
                }
                foreach (var rebind in this.Rebinds) rebind.Dispose();
            }
        }

        private const int KEYBOARD_COLUMN = 0;
        private const int MOUSE_COLUMN = 1;
        public GridHeader Header { get; } = new GridHeader();
        public ObservableCollection<GridGroup> Groups { get; } = new ObservableCollection<GridGroup>();
        private List<BindableGroup> _bindableGroups = new List<BindableGroup>();
        /// <summary>
        /// Devices of the current profile in sorted order, where the list index is the column
        /// number used by cells, Bind and GetColumnIndex.
        /// </summary>
        private List<IDevice> _devices = new List<IDevice>();
        private List<DeviceInstance> DEVICE_COLUMNS = new List<DeviceInstance>();
        private List<IDevice> DEVICE_COLUMNS2 = new List<IDevice>();
        private ObservableCollection<GridRow> FastRows { get; set; } = new ObservableCollection<GridRow>();

        private ActionFilter _actionFilter;
        /// <summary>
        /// Setting the filter rebuilds the rows at once with the current search data, but the
        /// header is left unchanged and no property change is raised.
        /// </summary>
        public ActionFilter ActionFilter
        {
            get { return this._actionFilter; }
            set
            {
                this._actionFilter = value;
                createGridRows(this.KeybindSearchOverlayData);
            }
        }
        private KeybindSearchOverlayData _keybindSearchOverlayData = new KeybindSearchOverlayData();
        /// <summary>
        /// Setting new search data rebuilds the rows the same way as ActionFilter, using the new
        /// value.
        /// </summary>
        public KeybindSearchOverlayData KeybindSearchOverlayData
        {
            get { return this._keybindSearchOverlayData; }
            set
            {
                this._keybindSearchOverlayData = value;
                createGridRows(this.KeybindSearchOverlayData);
            }
        }
        private Profile _currentProfile = new Profile();
        public Profile CurrentProfile
        {
            get { return this._currentProfile; }
            // The steps run even when the same profile is assigned again, since only the
            // notification depends on a change. initProfile must come first because the header and
            // the rows both index _devices.
            set
            {
                this.RaiseAndSetIfChanged(ref this._currentProfile, value);

                this.initProfile();

                this.createGridHeader();
                this.createGridRows(this.KeybindSearchOverlayData);
            }
        }

        /// <summary>
        /// Bindable groups are read now if a config is already loaded, and reloaded later by the
        /// config and language events.
        /// </summary>
        public BindingsGridViewModel(IPlatform platform) : base(platform)
        {
            if (_platform.Config != null)
            {
                this._bindableGroups = _platform.Config.GetBindableGroups();
            }

            this.initializeEventHandlers();
        }

        /// <summary>
        /// The cell's column must be a valid index into _devices. For example, with three devices a
        /// column of 3 or -1 is logged as an error and nothing is bound.
        /// </summary>
        public async Task Bind(GridCell cell)
        {
            if (cell.DeviceColumn < 0 || cell.DeviceColumn >= this._devices.Count)
            {
                this._platform.Error($"Cannot keybind. The device in column index {cell.DeviceColumn} wasn't found", null);
                return;
            }

            IDevice device = this._devices[cell.DeviceColumn];
            if (device == null)
            {
                this._platform.Debug($"Unable to bind device: Device width column index '{cell.DeviceColumn}' not found", LogType.Constructor);
                return;
            }

            // The action is looked up by its name within its action map, and an unknown pair stops
            // the binding with a logged error.
            BindableAction? action = this._platform.Config.LocalizationService.GetBindableActionFromName(cell.Action, cell.ActionMap);
            if (action == null)
            {
                this._platform.Error($"Attempt to find bindable action",
                    new Exception($"Unknown action '{cell.Action}' in group '{cell.ActionMap}'"));
                return;
            }

            KeybindProcess process = new KeybindProcess(this._platform.DeviceManager);
            CancellationTokenSource cancel = new CancellationTokenSource();

            KeybindOverlayViewModel keybindOverlayViewModel = new KeybindOverlayViewModel(_platform);
            // The overlay is shown before listening starts and closed after BindActionAsync
            // returns, whatever its result.
            MainViewModel.Instance?.ShowOverlay(keybindOverlayViewModel);

            this._platform.Debug($"Listening for input on {action.Title}", LogType.Constructor);
            KeybindProcessResult? result = await process.BindActionAsync(action, cancel, device);
            this._platform.Debug($"Process stopped", LogType.Constructor);
            
            MainViewModel.Instance?.ExitOverlay(false);
            
            this.RebindCompleted?.Invoke(this, new EventArgs());

            // A null result or one without DeviceInput leaves the profile unchanged. Otherwise a
            // Rebind holding only the input setting is written for the cell's action map and
            // action, and the cell itself is not touched here.
            if (result?.DeviceInput != null)
            {
                Rebind rebind = new Rebind() { Input = result.DeviceInput.Setting };
                this._currentProfile.SetRebind(cell.ActionMap, cell.Action, rebind, true);
                this._platform.Debug($"Added {rebind.Input} to profile on {action.Title}", LogType.Constructor);
            }
        }

        /// <summary>
        /// Both handlers only replace the group list, so the grid shows the new groups after the
        /// next rows rebuild.
        /// </summary>
        private void initializeEventHandlers()
        {
            this._platform.ConfigLoaded += delegate (object o, ConfigLoadedEventArgs s)
            {
                this._bindableGroups = _platform.Config.GetBindableGroups();
            };
            // The groups come from the labels, which load after the config.
            this._platform.LanguageLoaded += delegate (object o, LanguageLoadedEventArgs s)
            {
                this._bindableGroups = _platform.Config.GetBindableGroups();
            };
        }

        /// <summary>
        /// A null profile keeps the previous device list. Otherwise active, absent and available
        /// devices are combined and then sorted.
        /// </summary>
        private void initProfile()
        {
            if (this._currentProfile == null)
                return;

            DeviceLists devices = this._platform.DeviceManager.GetDeviceListsByProfile(this._currentProfile, true);
            this._devices = new List<IDevice>();
            this._devices.AddRange(devices.Active);
            this._devices.AddRange(devices.Absent);
            this._devices.AddRange(devices.Available);

            // For example, Joystick 2, Mouse 1, Keyboard 1 and Joystick 1 sort to Keyboard 1,
            // Mouse 1, Joystick 1, Joystick 2, and a gamepad ranks after all of them.
            this._devices.Sort(delegate (IDevice a, IDevice b)
            {
                // Keyboards, then mice, then joysticks, then any other type, each in instance order.
                int rank(IDevice device) => device.Type switch { DeviceType.Keyboard => 0, DeviceType.Mouse => 1, DeviceType.Joystick => 2, _ => 3 };
                return rank(a) != rank(b) ? rank(a).CompareTo(rank(b)) : a.Instance.CompareTo(b.Instance);
            });
        }

        /// <summary>
        /// The previous header controls are disposed before Columns is cleared, and then one column
        /// is added per device.
        /// </summary>
        private void createGridHeader()
        {
            this.Header.Text = "Action";
            foreach (GridHeaderColumn column in this.Header.Columns) column.RebindControlViewModel?.Dispose();
            this.Header.Columns.Clear();
            foreach (IDevice device in this._devices)
            {
                RebindControlViewModel? rebindControlViewModel = null;
                ISolidColorBrush color = UIHelper.GetColorFromDeviceInstance(DeviceInstance.FromDevice(device));
                // Only these four device types get a header column, so a device of any other type
                // has cells but no header entry.
                switch (device.Type)
                {
                    case DeviceType.Mouse:
                        rebindControlViewModel = RebindControlViewModel.Construct($"Mouse {device.Instance}", color, "mouse-icon.png", this._platform);
                        break;
                    case DeviceType.Keyboard:
                        rebindControlViewModel = RebindControlViewModel.Construct($"Keyboard {device.Instance}", color, "keyboard-icon.png", this._platform);
                        break;
                    case DeviceType.Joystick:
                        rebindControlViewModel = RebindControlViewModel.Construct($"Joystick {device.Instance}", color, "joystick-icon.png", this._platform);
                        break;
                    case DeviceType.Gamepad:
                        rebindControlViewModel = RebindControlViewModel.Construct($"Gamepad {device.Instance}", color, "mouse-icon.png", this._platform);
                        break;
                }
                if (rebindControlViewModel != null)
                {
                    this.Header.Columns.Add(new GridHeaderColumn(device, rebindControlViewModel));
                }
            }
        }

        /// <summary>
        /// Linear search over _devices that returns the first device whose type, converted from the
        /// rebind's interface type, and instance both match. It returns -1 when no device matches.
        /// </summary>
        public int GetColumnIndex(Rebind rebind)
        {
            int index = 0;
            foreach (IDevice device in this._devices)
            {
                if (device.Type == KeybindingConsts.ConvertInterfaceType(rebind.Type) && device.Instance == rebind.Instance)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Rebuilds Groups from the bindable groups, the profile manager's rebinds, the action
        /// filter and the search results.
        /// </summary>
        private void createGridRows(KeybindSearchOverlayData filterData)
        {
            if (this._currentProfile == null)
            {
                this._platform.Debug($"Unable to create grid rows: Missing profile", LogType.Constructor);
                return;
            }

            // The old cells are disposed, so they no longer handle the module's rebind events.
            foreach (GridCell cell in this.Groups.SelectMany(group => group.Rows).SelectMany(row => row.Cells)) cell.Dispose();
            this.Groups.Clear();

            // When the module is missing, the grid stays empty because Groups was already cleared.
            KeybindingModule? keybindingModule = this._platform.GetModule<KeybindingModule>();
            if (keybindingModule == null)
            {
                this._platform.Debug($"Unable to get keybind module", LogType.Constructor);
                return;
            }

            ProfileManager profileManager = keybindingModule.ProfileManager;

            foreach (BindableGroup group in this._bindableGroups)
            {
                GridGroup gridGroup = new GridGroup() { GroupName = group.Title };
                foreach (BindableAction action in group.Actions)
                {
                    // With no search results every action starts out visible, and with results an
                    // action starts hidden until a result matches it.
                    bool visible = this.KeybindSearchOverlayData.Result.Count == 0;
                    int count = 0;

                    if (this.ActionFilter != ActionFilter.Nothing)
                    {
                        // Counts rebinds whose value is not blank, and this is only needed when a
                        // filter is set.
                        count = profileManager.GetRebinds(group.Name, action.Name)
                            .Where(r => !String.IsNullOrWhiteSpace(r.Value.Trim()))
                            .Count();
                    }

                    if (this.ActionFilter != ActionFilter.Nothing)
                    {
                        // OnlyBound keeps actions with at least one non-blank rebind and
                        // OnlyUnbound keeps those with none, while any other filter value skips
                        // the action. For example, under OnlyUnbound an action whose only rebind
                        // values are "" and " " has a count of 0 and is kept.
                        if (this.ActionFilter == ActionFilter.OnlyBound && count > 0 || this.ActionFilter == ActionFilter.OnlyUnbound && count == 0)
                        {

                        }
                        else
                        {
                            visible = false;
                            continue;
                        }
                    }

                    // Search results are applied only for these search types. Any other type keeps
                    // the visibility decided by whether the result list is empty.
                    if (filterData.Type == KeybindSearchType.Unknown || filterData.Type == KeybindSearchType.Action || filterData.Type == KeybindSearchType.Vehicle)
                        foreach (KeybindSearchViewModel.KeybindSearchAction searchAction in filterData.Result)
                        {
                            if (searchAction.Action == action.Name && searchAction.Group == group.Name)
                            {
                                visible = true;
                            }
                        }

                    if (visible)
                    {
                        // The row shows the localized action title, while its cells keep the raw
                        // group and action names for lookups.
                        GridRow row = new GridRow() { ActionName = this._platform.Config.LocalizationService.ActionTitle(action.Name) };
                        // Loop through each column (which is a device)
                        for (int deviceColumn = 0; deviceColumn < this._devices.Count; deviceColumn++)
                        {
                            GridCell cell = new GridCell(this, deviceColumn, group.Name, action.Name);
                            foreach (Rebind rebind in profileManager.GetRebinds(group.Name, action.Name))
                            {
                                // Each rebind goes into the cell whose column matches its device.
                                // Rebinds with no matching device give -1 and appear in no cell.
                                if (GetColumnIndex(rebind) == deviceColumn)
                                {
                                    RebindControlViewModel? rebindControlViewModel = RebindControlViewModel.Construct(
                                        group.Name,
                                        action.Name,
                                        rebind,
                                        this._platform
                                    );

                                    // Collisions come from the module's collision detector for
                                    // this rebind within its group and action.
                                    List<BindableAction> bindableActions = keybindingModule?.RebindCollisionDetector.GetCollisions(rebind, group.Name, action.Name) ?? new List<BindableAction>();
                                    if (rebindControlViewModel != null)
                                    {
                                        cell.Rebinds.Add(rebindControlViewModel);
                                        cell.Collisions.AddRange(bindableActions);
                                    }
                                }
                            }
                            row.Cells.Add(cell);
                        }
                        gridGroup.Rows.Add(row);
                    }
                }
                // Groups whose actions were all filtered out are not added to the grid.
                if (gridGroup.RowCount > 0)
                {
                    this.Groups.Add(gridGroup);
                }
            }
        }
    }
}
