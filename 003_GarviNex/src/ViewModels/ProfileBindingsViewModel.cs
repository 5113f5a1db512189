/*
 * Backs the key-binding page for a profile: it loads the profile's devices and action maps, builds
 * one group of action rows per localised action-map title, and keeps a device legend and a grid
 * view in step with them. Setting CurrentProfile drives the whole rebuild: InitFromProfile fills
 * ActionMaps, then the groups, the keybind search dialog and the legend are refreshed from it.
 * Rows can be hidden in two ways. Typed text and the bound/unbound filter run through the
 * parameterless FilterBindingsGroupViewModels. A result from the keybind search overlay runs
 * through the overload that takes KeybindSearchOverlayData. Device-change events from
 * DeviceDetector rebuild the device list and the legend.
 */
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using AlvoTro.Utility;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Timers;
using System.Windows.Input;
using static GarviNex.ViewModels.KeybindSearchViewModel;
namespace GarviNex.ViewModels
{
	public class ProfileBindingsViewModel : NavigationViewModelBase
	{
		// Navigation.
		private const string NAVIGATION_NAME = "Key Bindings";

		// Commands.
		public ReactiveCommand<Unit, Unit> CmdNothing { get; }
		/// <summary>
		/// The three filter commands set ActionMappingGroupFilter, re-run the text filter over the
		/// groups, then pass the same filter on to the grid view.
		/// </summary>
		public ReactiveCommand<Unit, Unit> CmdOnlyUnbound { get; }
		public ReactiveCommand<Unit, Unit> CmdOnlyBound { get; }
		public ReactiveCommand<Unit, Unit> CmdClearSearch { get; }
		public ReactiveCommand<Unit, Unit> CmdFocusSearch { get; }
		public ReactiveCommand<Unit, Unit> CmdViewGroups { get; }
		public ReactiveCommand<Unit, Unit> CmdViewGrid { get; }
		public ReactiveCommand<Unit, Unit> CmdToggleView { get; }

		// Sub ViewModels.
		DeviceOverviewViewModel deviceOverviewViewModel;
		public DeviceOverviewViewModel DeviceOverviewViewModel
		{
			get => deviceOverviewViewModel;
			set => this.RaiseAndSetIfChanged(ref deviceOverviewViewModel, value);
		}

		/// <summary>
		/// Holds one entry per distinct action-map title; it is cleared and refilled by
		/// UpdateBindingsGroupViewModels rather than replaced, so bound views keep the same
		/// collection.
		/// </summary>
		private ObservableCollection<BindingsGroupViewModel> bindingsGroupViewModels = new();
		public ObservableCollection<BindingsGroupViewModel> BindingsGroupViewModels
		{
			get
			{
				return this.bindingsGroupViewModels;
			}
		}


		public BindingsGroupViewModel First
		{
			get
			{
				return BindingsGroupViewModels[0];
			}
		}


		// Keybind search.
		private bool _keybindOverlayActive = false;
		/// <summary>
		/// Opened as an overlay by ShowKeybindSearch; its Closed and RebindCompleted events are
		/// wired in initializeEventHandlers.
		/// </summary>
		private KeybindSearchViewModel _keybindingSearchViewModel;
		public KeybindSearchViewModel KeybindSearchViewModel
		{
			get => _keybindingSearchViewModel;
			set => this.RaiseAndSetIfChanged(ref _keybindingSearchViewModel, value);
		}

		// Filters.
		private string actionMappingFilterValue = "";
		/// <summary>
		/// Text shown in the search box; unlike ActionMappingFilter, setting it does not filter
		/// anything.
		/// </summary>
		public string ActionMappingFilterValue
		{
			get => actionMappingFilterValue;
			set 
			{
				this.RaiseAndSetIfChanged(ref actionMappingFilterValue, value);
			}
		}

		private string actionMappingFilter = "";
		/// <summary>
		/// The trimmed value drives filtering; each set re-runs the text filter and drops any
		/// overlay result from the grid by giving it fresh, empty overlay data.
		/// </summary>
		public string ActionMappingFilter
		{
			get => actionMappingFilter;
			set
			{
				actionMappingFilter = value.Trim();
				this.RaisePropertyChanged();
				FilterBindingsGroupViewModels();
				BindingsGridViewModel.KeybindSearchOverlayData = new();
			}
		}

		public Avalonia.Controls.AutoCompleteFilterPredicate<string> AutoCompleteFilter
		{
			// Matches an autocomplete item when any string the spell checker returns for it
			// contains the lower-cased search text; a null search matches everything.
			get => new (
				(string? search, string item) =>
				{
					if (search == null)
					{
						return true;
					}

					var misspellings = spellChecker.GetMisspellings(item);
					foreach (var misspelling in misspellings)
					{
						if (misspelling.Contains(search.ToLower()))
						{
							return true;
						}
					}

					return false;
				});
		}
		public ObservableCollection<string> FilterSuggestions
		{
			// Rebuilt on every read, which also adds each suggested name to the spell checker used
			// by AutoCompleteFilter.
			get => buildFilterSuggestions();
		}

		private ActionFilter actionMappingGroupFilter;
		public ActionFilter ActionMappingGroupFilter
		{
			get => actionMappingGroupFilter;
			set => this.RaiseAndSetIfChanged(ref actionMappingGroupFilter, value);
		}
		
		private bool _filterExactName = false;
		public bool FilterExactName
		{
			get => _filterExactName;
			set => this.RaiseAndSetIfChanged(ref _filterExactName, value);
		}

		private ObservableCollection<DeviceInstance> deviceInstances = new();
		public ObservableCollection<DeviceInstance> DeviceInstances
		{
			get { return deviceInstances; }
			set => this.RaiseAndSetIfChanged(ref deviceInstances, value);
		}

		ObservableCollection<ActionMap> actionMaps = new ObservableCollection<ActionMap>();
		public ObservableCollection<ActionMap> ActionMaps
		{
			get { return actionMaps; }
			// The collection is filled in place by InitFromProfile; UpdateBindingsGroupViewModels
			// reads the same collection through its backing field.
			set { this.RaisePropertyChanged(); }
		}

		Profile? _currentProfile = null;
		public Profile? CurrentProfile {

			get { return _currentProfile; }
			set
			{
				// Compared before the field is written, so the profile's data is reloaded only
				// when a different, non-null profile is set.
				var updateBindings = (value != _currentProfile);
				this.RaiseAndSetIfChanged(ref _currentProfile, value);
				if (updateBindings && value != null)
				{
					// Runs after the field is written because InitFromProfile falls back to
					// _currentProfile when no keybinding module is present.
					InitFromProfile(value);
				}

				// These refreshes run on every set, even when the profile is unchanged.
				BindingsGridViewModel.CurrentProfile = _currentProfile;
				KeybindSearchViewModel.CurrentProfile = _currentProfile;
				UpdateBindingsGroupViewModels();

				UpdateKeybindSearchViewModel();
				updateLegend();
			}
		}

		private ActionGroupView _actionGroupView;
		public ActionGroupView ActionGroupView
		{
			get { return _actionGroupView; }
			set 
			{
				this.RaiseAndSetIfChanged(ref _actionGroupView, value);
				// Keeps the toggle's backing field in step with the chosen view and raises
				// ToggleGridView under its own name.
				this.RaiseAndSetIfChanged(ref _toggleGridView, value == ActionGroupView.Grid, nameof(ToggleGridView));
				this.RaisePropertyChanged(nameof(ShowGroupView));
				this.RaisePropertyChanged(nameof(ShowGridView));
			}
		}

		public bool ShowGroupView
		{
			get
			{
				return _actionGroupView == ActionGroupView.Default;
			}
		}

		public bool ShowGridView
		{
			get
			{
				return _actionGroupView == ActionGroupView.Grid;
			}
		}

		private bool _toggleGridView = false;
		public bool ToggleGridView
		{
			get => _toggleGridView;
			set
			{
				// Writes the field directly, without the ActionGroupView setter, so the view and the
				// two Show flags are raised by hand here.
				_actionGroupView =  value ? ActionGroupView.Grid : ActionGroupView.Default;
				this.RaiseAndSetIfChanged(ref _toggleGridView, value);
				this.RaisePropertyChanged(nameof(ActionGroupView));
				this.RaisePropertyChanged(nameof(ShowGroupView));
				this.RaisePropertyChanged(nameof(ShowGridView));
			}
		}

		BindingsGridViewModel _bindingsGridViewModel;
		public BindingsGridViewModel BindingsGridViewModel
		{
			get => _bindingsGridViewModel;
			set => this.RaiseAndSetIfChanged(ref _bindingsGridViewModel, value);
		}


		SpellChecker spellChecker = new SpellChecker();
		ObservableCollection<RebindControlViewModel> legend = new ObservableCollection<RebindControlViewModel>();

		/// <summary>
		/// Both sub view models are created before initializeEventHandlers, which subscribes to
		/// KeybindSearchViewModel's events.
		/// </summary>
		public ProfileBindingsViewModel(IPlatform _platform) : base(_platform, NAVIGATION_NAME)
		{
			CmdNothing = ReactiveCommand.Create(() => {
				ActionMappingGroupFilter = ActionFilter.Nothing;
				this.FilterBindingsGroupViewModels();
				BindingsGridViewModel.ActionFilter = ActionMappingGroupFilter;
			});
			CmdOnlyUnbound = ReactiveCommand.Create(() =>
			{
				ActionMappingGroupFilter = ActionFilter.OnlyUnbound;
				FilterBindingsGroupViewModels();
				BindingsGridViewModel.ActionFilter = ActionMappingGroupFilter;
			});
			CmdOnlyBound = ReactiveCommand.Create(() =>
			{
				ActionMappingGroupFilter = ActionFilter.OnlyBound;
				FilterBindingsGroupViewModels();
				BindingsGridViewModel.ActionFilter = ActionMappingGroupFilter;
			});
			CmdClearSearch = ReactiveUI.ReactiveCommand.Create(() =>
			{
				ActionMappingFilter = "";
				ActionMappingFilterValue = "";
			});

			CmdFocusSearch = ReactiveUI.ReactiveCommand.Create(() =>
			{
				ShowKeybindSearch();
			});

			CmdViewGroups = ReactiveUI.ReactiveCommand.Create(() =>
			{
				ActionGroupView = ActionGroupView.Default;
			});

			CmdViewGrid = ReactiveUI.ReactiveCommand.Create(() =>
			{
				ActionGroupView = ActionGroupView.Grid;
			});

			CmdToggleView = ReactiveUI.ReactiveCommand.Create(() =>
			{
				ActionGroupView = (ActionGroupView == ActionGroupView.Default) ? ActionGroupView.Grid : ActionGroupView.Default;
			});

			// Clicking this page's navigation entry clears both the applied filter and the text in
			// the search box.
			_navClick = () => { ActionMappingFilter = ""; ActionMappingFilterValue = ""; };

				this.KeybindSearchViewModel = new KeybindSearchViewModel(_platform);
			this.BindingsGridViewModel = new BindingsGridViewModel(_platform);


			initializeEventHandlers();
		}

		void initializeEventHandlers()
		{
			this.KeybindSearchViewModel.Closed += OnKeybindSearchClosed;
			this.KeybindSearchViewModel.RebindCompleted += OnKeybindSearchRebindComplete;

			// DeviceChanged is a static event, so this handler is registered on DeviceDetector
			// itself rather than on an instance.
			DeviceDetector.DeviceChanged += onDeviceChanged;
		}

		/// <summary>
		/// Replaces the device instances and action maps with the profile's own; the groups are
		/// built from these afterwards by UpdateBindingsGroupViewModels.
		/// </summary>
		public void InitFromProfile(Profile profile)
		{
			// Refresh DevicesInstance.
			DeviceInstances.Clear();

			foreach (DeviceInstance device in profile.GetDeviceInstances())
			{
				DeviceInstances.Add(device);
			}

			// Refresh Bindings.
			KeybindingModule? km = _platform.GetModule<KeybindingModule>();
			List<ActionMap> actionMaps;
			if (km != null)
			{
				// When the keybinding module is present, its profile manager picks the bindable
				// action maps using the config; otherwise they come straight from the current
				// profile.
				actionMaps = km.ProfileManager.GetBindableActionMaps(_config);
			}
			else
			{
				actionMaps = _currentProfile.GetActionMaps();
			}
			ActionMaps.Clear();

			if (actionMaps.Count == 0)
			{
				_platform.Debug("Profile contains 0 action maps", LogType.UI, LogLevel.Normal);
			}

			foreach (ActionMap actionMap in actionMaps)
			{
				ActionMaps.Add(actionMap);
			}
			_platform.Debug("Updating legend", LogType.UI, LogLevel.Verbose);
		}

		/// <summary>
		/// Applies the bound/unbound filter and the typed text to every action row, then shows each
		/// group only when at least one of its rows stays visible.
		/// </summary>
		public void FilterBindingsGroupViewModels()
		{

			// Filters of one or two characters leave visibility as it is. An empty filter still
			// runs, and without exact matching it shows every row, because splitting "" yields one
			// empty word that every title contains.
			if (ActionMappingFilter.Length > 0 && ActionMappingFilter.Length < 3)
			{
				return;
			}

			int totalCount = 0;
			foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
			{
				int count = 0;
				foreach (ActionMappingViewModel actionVM in groupVM.ActionMappingViewModels)
				{
					int boundCount = 0;
					if (this.ActionMappingGroupFilter != ActionFilter.Nothing)
					{
						// A rebind counts as bound when its value is not blank after trimming.
						boundCount = actionVM.Rebinds.Where(r => !string.IsNullOrWhiteSpace(r.Value.Trim())).Count();
					}

					if (this.ActionMappingGroupFilter != ActionFilter.Nothing)
					{
						// With OnlyBound, rows that have no bound rebind are hidden; with
						// OnlyUnbound, rows that have any bound rebind are hidden. Either way the
						// text match is skipped for that row.
						if ((this.ActionMappingGroupFilter == ActionFilter.OnlyBound && boundCount == 0) || (this.ActionMappingGroupFilter == ActionFilter.OnlyUnbound && boundCount > 0))
						{
							actionVM.Visible = false;
							continue;
						}
					}

					bool filter_joystick = false;
					foreach(var r in actionVM.Rebinds)
					{
                        var devIn = DeviceInput.FromRebind(r.Input);

						string name_on_joystick = "";


                        // For joystick inputs the config maps the last stroke's value to a button
                        // name, so a row can match a typed button name even when its title does
                        // not.
                        if (devIn?.Source?.Type == DeviceType.Joystick && !string.IsNullOrEmpty(devIn.Name))
                        {
                            name_on_joystick = _config.JoystickBindingToName(devIn.Strokes[devIn.Strokes.Length - 1].StrokeValue);
                        }


                        // A case-insensitive whole-name match is required, and only for inputs
                        // whose VPCButton is set.
                        if (devIn != null && devIn.VPCButton != null && (actionMappingFilter.ToLower() == name_on_joystick.ToLower()))
						{
							filter_joystick = true;

                            break;
						}
					}

					bool filter_action = false;
					// The filter is split on single spaces. Without exact matching, a title
					// matches when it contains any one word: "landing gear" matches "Deploy
					// landing gear" through "landing". With exact matching, the whole lower-cased
					// filter must equal the whole localised title.
					string[] spl = actionMappingFilter.Split(' ');
					var actionLocalisedName = _config.ActionTitle(actionVM.ActionName).ToLower();
					foreach (var w in spl)
					{
						if (_filterExactName && actionLocalisedName == actionMappingFilter.ToLower())
						{
							filter_action = true;
						}
						else if (!_filterExactName && actionLocalisedName.Contains(w.ToLower()))
						{
							filter_action = true;
							break;
						}
					}
					

					if (filter_action || filter_joystick)
					{
						actionVM.Visible = true;
						count++;
					}
					else
					{
						actionVM.Visible = false;
					}

				}

				totalCount += count;

				if (count == 0)
				{
					groupVM.Visible = false;
				}
				else
				{
					groupVM.Visible = true;
				}
			}

			// With fewer than 30 matching rows, every visible group is expanded; larger results
			// leave the expanded state as it was.
			if (totalCount < 30)
			{
				foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
				{
					if (groupVM.Visible)
					{
						groupVM.Expanded = true;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the groups from actionMaps. Maps whose localised titles are equal share one
		/// group, and a map with no title is keyed by its own name. For example, two maps both
		/// titled "Ship" yield one group. It is named after the first of those maps and holds both
		/// maps' actions.
		/// </summary>
		public void UpdateBindingsGroupViewModels()
		{
			_platform.Debug("Updating binding groups", LogType.UI, LogLevel.Normal);
			BindingsGroupViewModels.Clear();

			Dictionary<string, BindingsGroupViewModel> groupsVM = new Dictionary<string, BindingsGroupViewModel> ();
			foreach (ActionMap actionMap in actionMaps)
			{
				string key = _config.ActionMapTitle(actionMap.Name);
				if (string.IsNullOrEmpty(key))
				{
					key = actionMap.Name;
				}

				BindingsGroupViewModel bindingsGroupVM;
                if (!string.IsNullOrEmpty(key) && groupsVM.ContainsKey(key))
                {
					bindingsGroupVM = groupsVM[key];
				}
				else
				{
					bindingsGroupVM = new BindingsGroupViewModel(_platform);
					bindingsGroupVM.Name = actionMap.Name;
					bindingsGroupVM.BindableGroup = new BindableGroup();
					bindingsGroupVM.BindableGroup.Title = _config.ActionMapTitle(actionMap.Name);
					bindingsGroupVM.Expanded = false;
					groupsVM.Add(key, bindingsGroupVM);

				}

					foreach (var action in actionMap.Actions)
					{
						// Each row keeps the name of its own action map, which the overlay filter
						// and rebind matching compare against.
						ActionMappingViewModel actionMappingVM = ActionMappingViewModel.FromAction(actionMap.Name, action, _platform);
						actionMappingVM.CurrentProfile = _currentProfile;

						if (this.ActionMappingGroupFilter != ActionFilter.Nothing)
						{
							int boundCount = actionMappingVM.Rebinds.Where(r => !string.IsNullOrWhiteSpace(r.Value.Trim())).Count();
						}

						bindingsGroupVM.ActionMappingViewModels.Add(actionMappingVM);
					}
				
			}

			foreach(var pair in groupsVM)
            {
				BindingsGroupViewModels.Add(pair.Value);
            }
			// Bound views re-read FilterSuggestions, which rebuilds it from the new groups.
			this.RaisePropertyChanged(nameof(FilterSuggestions));

			// Only the first group starts expanded; new groups are created collapsed.
			if (BindingsGroupViewModels.Count> 0)
				BindingsGroupViewModels[0].Expanded = true;


			_platform.Debug("Updating binding groups > done", LogType.UI, LogLevel.Normal);
        }
	

		public void UpdateKeybindSearchViewModel()
		{
			_platform.Debug("Updating keybind search dialog", LogType.UI, LogLevel.Verbose);
			KeybindSearchViewModel.FilterActions();
			KeybindSearchViewModel.FilterVehicles();
			KeybindSearchViewModel.FilterButtons();
			_platform.Debug("Updating keybind search dialog > done", LogType.UI, LogLevel.Verbose);
		}

		/// <summary>
		/// Applies a keybind search overlay result, using the same bound/unbound rules and group
		/// visibility as the text filter but replacing the text match with the overlay's result.
		/// </summary>
		public void FilterBindingsGroupViewModels(KeybindSearchOverlayData filterData)
		{
			int totalCount = 0;
			foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
			{
				int count = 0;
				foreach (ActionMappingViewModel actionVM in groupVM.ActionMappingViewModels)
				{
					int boundCount = 0;
					if (this.ActionMappingGroupFilter != ActionFilter.Nothing)
					{
						boundCount = actionVM.Rebinds.Where(r => !string.IsNullOrWhiteSpace(r.Value.Trim())).Count();
					}

					if (this.ActionMappingGroupFilter != ActionFilter.Nothing)
					{
						if ((this.ActionMappingGroupFilter == ActionFilter.OnlyBound && boundCount == 0) || (this.ActionMappingGroupFilter == ActionFilter.OnlyUnbound && boundCount > 0))
						{
							actionVM.Visible = false;
							continue;
						}
					}

					// Hidden by default; only an overlay result that matches both action and
					// its action map, or a matching button binding, makes it visible again.
					actionVM.Visible = false;
					// Action, vehicle and unknown searches show a row when a result entry has the
					// same action and the same action map. Count increases once for each such
					// entry.
					if (filterData.Type == KeybindSearchType.Unknown || filterData.Type == KeybindSearchType.Action || filterData.Type == KeybindSearchType.Vehicle)
					{
						foreach (KeybindSearchAction actionKeybind in filterData.Result)
						{
							if (actionKeybind.Action == actionVM.Action && actionKeybind.Group == actionVM.ActionMap)
							{
								actionVM.Visible = true;
								count++;
							}
						}
					} 
					else if (filterData.Type == KeybindSearchType.Button && filterData.Button != null)
					{
						// Button searches show a row when one of its rebinds has the button's
						// device type and a value equal to the button's key label key.
						actionVM.Visible = (actionVM.Rebinds.Find((Rebind rebind) => rebind.Type == filterData.Button.DeviceType && filterData.Button.KeyLabel.Key == rebind.Value) != null);
						if (actionVM.Visible) {
							count++;
						}
					}

				}

				totalCount += count;

				if (count == 0)
				{
					groupVM.Visible = false;
				}
				else
				{
					groupVM.Visible = true;
				}
			}

			// As with the text filter, fewer than 30 matches expand every visible group.
			if (totalCount < 30)
			{
				foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
				{
					if (groupVM.Visible)
					{
						groupVM.Expanded = true;
					}
				}
			}
		}

		#region Filters

		/// <summary>
		/// Collects distinct action names, skipping actions named the same as their action map, and
		/// teaches each new name to the spell checker.
		/// </summary>
		private ObservableCollection<string> buildFilterSuggestions()
		{
			var suggestions = new ObservableCollection<string>();
			foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
			{
				foreach (ActionMappingViewModel actionVM in groupVM.ActionMappingViewModels)
				{
					if (actionVM.ActionName != actionVM.ActionMap)
					{
						if (!suggestions.Contains(actionVM.ActionName))
						{
							suggestions.Add(actionVM.ActionName);
							spellChecker.AddWord(actionVM.ActionName);
						}
					}
				}
			}
			return suggestions;
		}

		public ObservableCollection<RebindControlViewModel> Legend
		{
			get { return legend; }
			set
			{
				legend = value;
				this.RaisePropertyChanged();
			}

		}

		/// <summary>
		/// Rebuilds the legend with one chip per device the device manager lists for the current
		/// profile, in the order active, then absent, then available.
		/// </summary>
		private void updateLegend()
		{
			// The old chips let go of the keybinding module, as the grid's do when it is rebuilt.
			foreach (RebindControlViewModel item in legend) item.Dispose();
			legend.Clear();

			List<RebindControlViewModel> keyboards = new List<RebindControlViewModel>();
			List<RebindControlViewModel> joysticks = new List<RebindControlViewModel>();
			List<RebindControlViewModel> mice = new List<RebindControlViewModel>();

			DeviceLists deviceLists = _platform.DeviceManager.GetDeviceListsByProfile(_currentProfile, true);
			List<IDevice> devices = new List<IDevice>();

			devices.AddRange(deviceLists.Active);
			devices.AddRange(deviceLists.Absent);
			devices.AddRange(deviceLists.Available);
			
			foreach (IDevice device in devices)
			{
				RebindControlViewModel? rebindControlVM = null;

				// The chip colour comes from the device's instance, so each instance keeps a
				// consistent colour.
				var col = UIHelper.GetColorFromDeviceInstance(DeviceInstance.FromDevice(device));
				switch(device.Type)
				{
					case DeviceType.Mouse:
						rebindControlVM = RebindControlViewModel.Construct($"Mouse {device.Instance}", col, "mouse-icon.png", _platform);
						mice.Add(rebindControlVM);
						break;
					case DeviceType.Keyboard:
						rebindControlVM = RebindControlViewModel.Construct($"Keyboard {device.Instance}", col, "keyboard-icon.png", _platform);
						keyboards.Add(rebindControlVM);
						break;
					case DeviceType.Joystick:
						if (string.IsNullOrEmpty(device.Name))
						{
							// An unnamed joystick is labelled by its instance number, as mice and
							// keyboards always are; a named one is labelled by its name alone.
							rebindControlVM = RebindControlViewModel.Construct($"Joystick {device.Instance}", col, "joystick-icon.png", _platform);
						}
						else
						{
							rebindControlVM = RebindControlViewModel.Construct(device.Name ?? "", col, "joystick-icon.png", _platform);
						}
						joysticks.Add(rebindControlVM);
						break;
				}


				// Devices of any type other than mouse, keyboard or joystick get no chip.
				if (rebindControlVM is not null)
					legend.Add(rebindControlVM);
			}
		}
		#endregion

		#region Commands 

		/// <summary>
		/// The flag stops a second overlay being opened while one is showing; OnKeybindSearchClosed
		/// clears it.
		/// </summary>
		public void ShowKeybindSearch()
		{
			if (!_keybindOverlayActive)
			{
				_keybindOverlayActive = true;
				MainViewModel.Instance?.ShowOverlay(this.KeybindSearchViewModel);
				this.KeybindSearchViewModel.Open(this);
			}
		}

		public void OnKeybindSearchClosed(object sender, ViewModelOverlayEventArgs<ViewModelOverlayData> args)
		{
			// Cleared before the result checks so the overlay can be opened again even after a
			// cancelled or empty close.
			_keybindOverlayActive = false;

			if (!args.Success)
			{
				return;
			}

			var data = args.Data;
			if (data == null)
			{
				return;
			}

			var filterData = data as KeybindSearchOverlayData;
			if (filterData != null)
			{
				// Only the search box text is set, not ActionMappingFilter, so the text filter
				// does not run and the grid keeps the overlay data set just after.
				ActionMappingFilterValue = filterData.SearchInput;
				FilterBindingsGroupViewModels(filterData);
				BindingsGridViewModel.KeybindSearchOverlayData = filterData;
			}
		}
		
		/// <summary>
		/// Applies a rebind made in the search dialog to every matching row; an unsuccessful result
		/// changes nothing.
		/// </summary>
		public void OnKeybindSearchRebindComplete(object sender, KeybindSearchViewModelRebindEventArgs args)
		{
			if (!args.Result.Success)
			{
				return;
			}

			foreach (BindingsGroupViewModel groupVM in BindingsGroupViewModels)
			{
				foreach (ActionMappingViewModel actionMappingVM in groupVM.ActionMappingViewModels)
				{
					// Matches on action map and action name; a group may hold the actions of several
					// maps with the same title, so the map is each action's own.
					if (actionMappingVM.ActionMap != args.GroupName || actionMappingVM.Action != args.ActionName)
					{
						continue;
					}

					// This updates the button in the main grid.
					actionMappingVM.Rebind(args.Rebind);
				}
			}
		}

		#endregion
	


		/// <summary>
		/// Rebuilds DeviceInstances from the detector's current devices, leaving out mice, then
		/// refreshes the legend.
		/// </summary>
		private void onDeviceChanged(object? sender, DeviceChangedEventArgs args)
		{
			DeviceInstances.Clear();

			var instances = new List<DeviceInstance>();
			foreach(var inst in DeviceDetector.GetDetectedDeviceInstances())
			{
				if(inst.Type != "mouse")
                {
					instances.Add(inst);
				}
			}

			Dictionary<string, int> order = new Dictionary<string, int>();
			order["joystick"] = 1;
			order["keyboard"] = 0;
			// Sorts by a composed string of type rank and instance, so keyboard 1 becomes "0 1"
			// and comes before joystick 1 as "1 1".
			foreach (DeviceInstance device in instances.OrderBy(d => order[d.Type].ToString()+" "+d.Instance))
			{
				DeviceInstances.Add(device);
			}


			updateLegend();
		}
	}
}
