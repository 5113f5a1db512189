/*
 * Backs a search overlay that matches typed text against bindable actions, vehicles and input
 * button labels, and hands a chosen result back when the overlay closes. Each assignment to
 * SearchInput reruns all three filters. The filters fill the full Matching lists and the capped
 * Suggested collections shown in the UI. Action groups, the localization service and vehicle data
 * arrive only with the platform's LanguageLoaded event, and button search also waits for
 * CurrentProfile. The Select methods record the result type and close, and close() packages the
 * search text, type, button and matching actions. Bind captures a new input for one action and
 * writes it to the profile.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Styling;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Models;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using AlvoTro.Utility;
using ReactiveUI;

namespace GarviNex.ViewModels
{
	public class KeybindSearchViewModel : ViewModelOverlayBase<ViewModelOverlayData>
	{
		/// <summary>
		/// Full, uncapped result of the last action filter, or the vehicle's actions after
		/// SelectVehicle; close() returns this list as the overlay result.
		/// </summary>
		public List<KeybindSearchAction> MatchingActions { get; set; } = new List<KeybindSearchAction>();
		/// <summary>
		/// First MAX_ACTION_SUGGESTIONS entries of MatchingActions, each with its rebind controls
		/// filled in; rebind notifications from the keybinding module are applied only to these.
		/// </summary>
		public ObservableCollection<KeybindSearchAction> SuggestedActions { get; set; } = new ObservableCollection<KeybindSearchAction>();
		public List<KeybindSearchVehicle> MatchingVehicles { get; set; } = new List<KeybindSearchVehicle>();
		public ObservableCollection<KeybindSearchVehicle> SuggestedVehicles { get; set; } = new ObservableCollection<KeybindSearchVehicle>();
		public List<KeybindSearchButton> MatchingButtons { get; set; } = new List<KeybindSearchButton>();
		public SuggestedButtonResults SuggestedButtons { get; set; } = new SuggestedButtonResults();

		private VehicleMetaData[] vehicleMetaDatas = System.Array.Empty<VehicleMetaData>();
		private Thickness _margin;
		/// <summary>
		/// Set only by CancelAndClose and cleared on each opening; it decides whether close()
		/// reports success and includes results.
		/// </summary>
		private bool _cancelled = false;
		/// <summary>
		/// Cap shared by action suggestions, vehicle suggestions and each of the four button
		/// buckets.
		/// </summary>
		public const int MAX_ACTION_SUGGESTIONS = 5;

		private string _searchInput = "";
		private string _searchInputPrev = "";

		private Profile _currentProfile;
		private LocalizationService localizationService;

		private ObservableCollection<BindingsGroupViewModel> bindingsGroupViewModels = new ObservableCollection<BindingsGroupViewModel>();
		private List<BindableGroup> _bindableGroups = new List<BindableGroup>();
		/// <summary>
		/// Kind of result the overlay closes with; set by the Select methods and reset to Unknown
		/// on opening.
		/// </summary>
		private KeybindSearchType _selectedType;
		private KeybindSearchButton? _selectedButton;
		private Dictionary<(string, string, string), RebindControlViewModel> groupActionRebindMap = new Dictionary<(string, string, string), RebindControlViewModel>();

		private KeybindingModule? _keybindingModule;

		public event KeybindSearchViewModelRebindEventHandler? RebindCompleted;
		public event EventHandler? RebindStarted;

		public string SearchInput
		{
			get { return _searchInput; }
			set
			{
				_searchInputPrev = _searchInput;
				this.RaiseAndSetIfChanged(ref _searchInput, value);
				// The filters run on every assignment, even when the value is unchanged and no
				// change notification is raised. Assigning the backing field directly skips them,
				// which SelectVehicle and SelectButton rely on.
				FilterActions();
				FilterVehicles();
				FilterButtons();
			}
		}

		public Thickness Margin
		{
			get
			{
				return _margin;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _margin, value);
			}
		}

		public ObservableCollection<BindingsGroupViewModel> BindingsGroupViewModels
		{
			get
			{
				return bindingsGroupViewModels;
			}
		}

		public List<BindableGroup> BindableGroups
		{
			get
			{
				return _bindableGroups;
			}
		}

		public ReactiveCommand<Unit, Unit> Command { get; set; }

		public int ActionMatches
		{
			get
			{
				return MatchingActions.Count;
			}
		}

		public int VehicleMatches
		{
			get
			{
				return MatchingVehicles.Count;
			}
		}

		public int ButtonMatches
		{
			get
			{
				return MatchingButtons.Count;
			}
		}

		/// <summary>
		/// These four counts read the capped buckets, so each is at most MAX_ACTION_SUGGESTIONS,
		/// and the UI learns of new values only when FilterButtons raises them.
		/// </summary>
		public int JoystickButtonMatches
		{
			get
			{
				return SuggestedButtons.JoystickButtons.Count;
			}
		}
		public int MouseButtonMatches
		{
			get
			{
				return SuggestedButtons.MouseButtons.Count;
			}
		}
		public int KeyboardButtonMatches
		{
			get
			{
				return SuggestedButtons.KeyboardButtons.Count;
			}
		}
		public int GamepadButtonMatches
		{
			get
			{
				return SuggestedButtons.GamepadButtons.Count;
			}
		}

		/// <summary>
		/// Needed by FilterButtons, Bind and getRebindControls; setting it does not rerun the
		/// filters, so results reflect it from the next SearchInput change.
		/// </summary>
		public Profile? CurrentProfile
		{
			get
			{
				return _currentProfile;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _currentProfile, value);
			}
		}

		public KeybindSearchViewModel(IPlatform platform) : base(platform)
		{
			// Until this event fires, BindableGroups and the vehicle data are empty, so action and
			// vehicle searches find nothing and button search returns early for lack of a
			// localization service.
			_platform.LanguageLoaded += delegate (object? o, LanguageLoadedEventArgs args)
			{
				this.localizationService = args.LocalizationService;
				this._bindableGroups = platform.Config.GetBindableGroups();
				loadVehicleMetaDatas();
			};

			// The keybinding module may be ready before or after this view model is built, so it
			// is taken now if present, otherwise from the first ModuleReady event that carries it.
			KeybindingModule? keybindingModule = platform.GetModule<KeybindingModule>();
			if (keybindingModule != null)
			{
				SetKeybindingModule(keybindingModule);
			}
			else
			{
				platform.ModuleReady += delegate (object? sender, ModuleReadyEventArgs args)
				{
					if (args.Module is KeybindingModule keybindingModule)
					{
						SetKeybindingModule(keybindingModule);
					}
				};
			}

			Opened += delegate (object? o, ViewModelOverlayEventArgs<ViewModelOverlayData> a)
			{
				// Clears a cancel from an earlier opening so the next close reports success unless
				// cancelled again.
				_cancelled = false;
				// Likewise the choice of the previous opening: Enter applies the typed text.
				_selectedType = KeybindSearchType.Unknown;
			};
		}

		/// <summary>
		/// Keeps the module as the source of action maps for getRebindControls and subscribes to
		/// its rebind notifications so suggested actions stay current.
		/// </summary>
		private void SetKeybindingModule(KeybindingModule keybindingModule)
		{
			_keybindingModule = keybindingModule;
			_keybindingModule.ProfileRebindComplete += profileRebindCompleteEventHandler;
		}

		/// <summary>
		/// Fills vehicleMetaDatas from the bundled JSON asset. A missing or empty asset leaves the
		/// current array unchanged, JSON that deserializes to null yields an empty array, and any
		/// read or parse exception is swallowed with the array left as it was.
		/// </summary>
		private void loadVehicleMetaDatas()
		{
			string jsonString = "";
			try
			{
				using (Stream? assetStream = _platform.Assets().GetAssetStream("Assets/vehicle_data.json"))
				{
					if (assetStream != null)
					{
						byte[] buffer = new byte[4096];
						// Sized for the most characters 4096 bytes can decode to, so GetChars
						// never overflows it.
						char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(buffer.Length)];
						int bytesRead = 0;
						// One decoder for all chunks keeps a multi-byte UTF-8 character split across a
						// 4096-byte boundary whole.
						System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
						do
						{
							// The loop ends on the read that returns 0 bytes; that last pass
							// decodes nothing and appends an empty string.
							bytesRead = assetStream.Read(buffer, 0, buffer.Length);
							jsonString += new string(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
						}
						while (bytesRead > 0);
					}

					if (!string.IsNullOrEmpty(jsonString))
					{
						vehicleMetaDatas = JsonSerializer.Deserialize<VehicleMetaData[]>(jsonString) ?? System.Array.Empty<VehicleMetaData>();
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Find all the actions that match the user's search input and show those in the GUI
		/// </summary>
		public void FilterActions()
		{
			// An empty SearchInput matches every action, since IndexOf with an empty string
			// returns 0.
			MatchingActions.Clear();
			foreach (BindableGroup group in BindableGroups)
			{
				foreach (BindableAction action in group.Actions)
				{
					if (action.Title.ToLower().IndexOf(SearchInput.ToLower()) >= 0)
					{
						MatchingActions.Add(new KeybindSearchAction(action.Title, group.Title, group.Name, action.Name, _platform));
					}
				}
			}

			SuggestedActions.Clear();
			// Takes the first min(MAX_ACTION_SUGGESTIONS, match count) matches in group order; for
			// example 12 matches give 5 suggestions and 3 matches give 3.
			for (int i = 0; i < (MAX_ACTION_SUGGESTIONS < MatchingActions.Count ? MAX_ACTION_SUGGESTIONS : MatchingActions.Count); i++)
			{
				SuggestedActions.Add(MatchingActions[i]);
			}

			// Set all the rebind controls for each action
			foreach (KeybindSearchAction suggestedAction in SuggestedActions)
			{
				// Rebind controls are rebuilt from the current action maps each time the filter
				// runs.
				suggestedAction.Rebinds.Clear();
				List<RebindControlViewModel> rebindControls = getRebindControls(suggestedAction.Group, suggestedAction.Action);

				foreach (RebindControlViewModel rebindControl in rebindControls)
				{
					suggestedAction.Rebinds.Add(rebindControl);
				}

				// Set the helper text if we have multiple matches
				if (SuggestedActions.Count(action => action.Title == suggestedAction.Title) > 1)
				{
					// Keeps the group title up to its first dash without trimming, so a group
					// titled "Ship - Flight" yields "Ship ", and a title with no dash gives empty
					// text. Suggestions whose title is unique keep the default empty string.
					suggestedAction.HelperText = suggestedAction.GroupTitle.IndexOf("-") > -1 ? suggestedAction.GroupTitle.Substring(0, suggestedAction.GroupTitle.IndexOf("-")) : "";
				}
			}

			// SuggestedActions notifies the UI on its own; only the plain count needs an explicit
			// notification.
			this.RaisePropertyChanged(nameof(ActionMatches));
		}

		/// <summary>
		/// The user can search a vehicle manufacturer or model to find applicable bindings for that vehicle
		/// </summary>
		public void FilterVehicles()
		{
			MatchingVehicles.Clear();
			foreach (var vehicle in vehicleMetaDatas)
			{
				// All three checks ignore case, and an empty SearchInput matches every vehicle.
				var manufacturerMatch = vehicle.Manufacturer.Contains(SearchInput, StringComparison.OrdinalIgnoreCase);
				var modelMatch = vehicle.Model.Contains(SearchInput, StringComparison.OrdinalIgnoreCase);
				// Also check if the input is comprised of both Manufacturer and Model e.g "ANVL Arrow"
				var fullModelNameMatch = ($"{vehicle.Manufacturer} {vehicle.Model}").Contains(SearchInput, StringComparison.OrdinalIgnoreCase);
				if (manufacturerMatch || modelMatch || fullModelNameMatch)
				{
					// This display name is also the text SelectVehicle puts into the search box.
					MatchingVehicles.Add(new KeybindSearchVehicle(vehicle, _platform) { Name = vehicle.Manufacturer + " " + vehicle.Model });
				}
			}

			SuggestedVehicles.Clear();
			for (int i = 0; i < (MAX_ACTION_SUGGESTIONS < MatchingVehicles.Count ? MAX_ACTION_SUGGESTIONS : MatchingVehicles.Count); i++)
			{
				SuggestedVehicles.Add(MatchingVehicles[i]);
			}

			this.RaisePropertyChanged(nameof(VehicleMatches));
		}

		public void FilterButtons()
		{
			// Returns before clearing, so earlier button results stay in place until both a
			// profile and a localization service exist.
			if (_currentProfile == null || localizationService == null)
			{
				return;
			}
			MatchingButtons.Clear();

			foreach (LocalizationService.KeyLabel keyLabel in localizationService.Keys)
			{
				if (keyLabel.Label.Contains(SearchInput, StringComparison.OrdinalIgnoreCase))
				{
					MatchingButtons.Add(new KeybindSearchButton(keyLabel.Label, keyLabel, _platform));
				}
			}

			SuggestedButtons.ClearAll();

			// Matches are bucketed by the Device text of KeybindSearchButton, and each bucket
			// keeps its first MAX_ACTION_SUGGESTIONS. Joystick uses a substring test, so numbered
			// names such as "Joystick 2" share one bucket. Matches with any other device text, or
			// beyond a full bucket, count toward ButtonMatches but are not suggested.
			foreach (KeybindSearchButton button in MatchingButtons)
			{
				if (button.Device.Contains("Joystick") && SuggestedButtons.JoystickButtons.Count < MAX_ACTION_SUGGESTIONS)
				{
					SuggestedButtons.JoystickButtons.Add(button);
				}
				else if (button.Device == "Keyboard" && SuggestedButtons.KeyboardButtons.Count < MAX_ACTION_SUGGESTIONS)
				{
					SuggestedButtons.KeyboardButtons.Add(button);
				}
				else if (button.Device == "Gamepad" && SuggestedButtons.GamepadButtons.Count < MAX_ACTION_SUGGESTIONS)
				{
					SuggestedButtons.GamepadButtons.Add(button);
				}
				else if (button.Device == "Mouse" && SuggestedButtons.MouseButtons.Count < MAX_ACTION_SUGGESTIONS)
				{
					SuggestedButtons.MouseButtons.Add(button);
				}
			}

			this.RaisePropertyChanged(nameof(ButtonMatches));
			this.RaisePropertyChanged(nameof(JoystickButtonMatches));
			this.RaisePropertyChanged(nameof(MouseButtonMatches));
			this.RaisePropertyChanged(nameof(KeyboardButtonMatches));
			this.RaisePropertyChanged(nameof(GamepadButtonMatches));
		}

		public void SelectAction(string name)
		{
			// Goes through the property so all filters rerun with the chosen title;
			// MatchingActions then holds every action whose title contains it, and close() returns
			// that list.
			SearchInput = name;
			_selectedType = KeybindSearchType.Action;
			ApplyAndClose();
		}

		/// <summary>
		/// Replaces MatchingActions with the actions listed for the vehicle, reading each entry as
		/// a group name and an action name separated by a dash. List order is kept, and entries
		/// whose group or action is not in BindableGroups are skipped.
		/// </summary>
		public void SelectVehicle(KeybindSearchVehicle keybindSearchVehicle)
		{
			MatchingActions.Clear();
			foreach (string keybindAction in keybindSearchVehicle.Vehicle.Keybinds)
			{
				string[] actionParts = keybindAction.Split("-");
				foreach (BindableGroup group in BindableGroups)
				{
					if (group.Name != actionParts[0])
					{
						continue;
					}
					foreach (BindableAction action in group.Actions)
					{
						if(action.Name != actionParts[1])
						{
							continue;
						}
						MatchingActions.Add(new KeybindSearchAction(action.Title, group.Title, group.Name, action.Name, _platform));
					}
				}
			}
			// Writes the field, not the property, so the filters cannot overwrite the vehicle's
			// action list before close() reads it.
			_searchInput = keybindSearchVehicle.Name;
			_selectedType = KeybindSearchType.Vehicle;
			ApplyAndClose();
		}

		public void SelectButton(KeybindSearchButton keybindSearchButton)
		{
			// Also bypasses the setter, so MatchingActions keeps the results of the last typed
			// search.
			_searchInput = keybindSearchButton.Name;
			_selectedType = KeybindSearchType.Button;
			_selectedButton = keybindSearchButton;
			ApplyAndClose();
		}

		protected override bool canClose()
		{
			return true;
		}

		/// <summary>
		/// Search text, type and button are passed on every close; the matching actions and a true
		/// Success only when the overlay was not cancelled.
		/// </summary>
		protected override ViewModelOverlayEventArgs<ViewModelOverlayData> close()
		{
			KeybindSearchOverlayData overlayData = new KeybindSearchOverlayData();
			overlayData.SearchInput = SearchInput;
			overlayData.Button = _selectedButton;
			overlayData.Type = _selectedType;

			if (!_cancelled)
			{
				foreach (KeybindSearchAction matchedAction in MatchingActions)
				{
					overlayData.Result.Add(matchedAction);
				}
			}

			return new ViewModelOverlayEventArgs<ViewModelOverlayData>()
			{
				Success = !_cancelled,
				Data = overlayData
			};
		}

		public void ApplyAndClose()
		{
			Close(this);
		}

		public void CancelAndClose()
		{
			// Has to be set before Close so that close() sees the cancellation.
			_cancelled = true;
			Close(this);
		}

		/// <summary>
		/// Listens for one device input for the given action and stores it as a rebind in the
		/// current profile. Being async void, it returns to its caller at the first await and
		/// cannot be awaited.
		/// </summary>
		public async void Bind(KeybindSearchAction keybindSearchAction)
		{
			if (_currentProfile == null)
			{
				_platform.Error("Attempting to bind to profile, but profile is missing. Is a profile loaded?");
				return;
			}

			KeybindProcess keybindProcess = new KeybindProcess(_platform.DeviceManager);
			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

			BindableAction? bindableAction = _platform.Config.LocalizationService.GetBindableActionFromName(keybindSearchAction.Action, keybindSearchAction.Group);

			if (bindableAction == null)
			{
				_platform.Error($"Attempt to find bindable action", new Exception($"Unknown action '{keybindSearchAction.Action}' in group '{keybindSearchAction.Group}'"));
				return;
			}

			// The capture overlay cannot be dismissed with Escape while input is awaited; Escape
			// is enabled again before the overlay is exited.
			var keybindOverlayViewModel = new KeybindOverlayViewModel(_platform);
			MainViewModel.Instance?.ShowOverlay(keybindOverlayViewModel);
			keybindOverlayViewModel.CloseOnEscape = false;

			_platform.Debug($"Listening for input on {bindableAction.Title}");
			KeybindProcessResult result = await keybindProcess.BindActionAsync(bindableAction, cancellationTokenSource);
			keybindOverlayViewModel.CloseOnEscape = true;
			MainViewModel.Instance?.ExitOverlay(false);
			_platform.Debug("Process stopped");
			// Raised for every finished capture, successful or not, before the profile is touched.
			RebindCompleted?.Invoke(this, new KeybindSearchViewModelRebindEventArgs(result));

			if (!result.Success || result.DeviceInput == null)
			{
				return;
			}

			Rebind rebind = new Rebind()
			{
				Input = result.DeviceInput.Setting
			};

			string group = keybindSearchAction.Group;
			string action = keybindSearchAction.Action;
			_currentProfile.SetRebind(group, action, rebind, true);
			_platform.Debug($"Added {rebind.Input} to profile on {bindableAction.Title}");
		}

		/// <summary>
		/// Applies a rebind notification to the first suggested action with the same group and
		/// action name; actions not currently suggested are ignored.
		/// </summary>
		private void profileRebindCompleteEventHandler(object? sender, ProfileRebindEventArgs args)
		{
			foreach (KeybindSearchAction suggestedAction in SuggestedActions)
			{
				if (suggestedAction.Group != args.ActionMap || suggestedAction.Action != args.Action)
				{
					continue;
				}
				handleKeybindSearchActionOnRebindComplete(suggestedAction, args);
				return;
			}
		}

		private void handleKeybindSearchActionOnRebindComplete(KeybindSearchAction keybindSearchAction, ProfileRebindEventArgs args)
		{
			// On removal, the first control whose input equals the removed input is dropped;
			// nothing happens if no control matches.
			if (args.Removed)
			{
				RebindControlViewModel? existingRebind = keybindSearchAction.Rebinds
							.Where(rebind => rebind.ActionRebind.Input == args.Rebind.Input)
							.FirstOrDefault();
				if (existingRebind != null)
				{
					keybindSearchAction.Rebinds.Remove(existingRebind);
				}
				return;
			}
			RebindControlViewModel? matchedRebindControl = null;

			// There is no break here, so if several controls share the prefix, the last one is
			// updated.
			foreach (RebindControlViewModel rebindControl in keybindSearchAction.Rebinds)
			{
				if (rebindControl.ActionRebind.Prefix == args.Rebind.Prefix)
				{
					matchedRebindControl = rebindControl;
				}
			}

			// With no control for this prefix, a new one is added, marked new and given the same
			// size as the controls built in getRebindControls.
			if (matchedRebindControl == null)
			{
				var rebindControl = RebindControlViewModel.Construct(keybindSearchAction.Group, keybindSearchAction.Action, args.Rebind, _platform);

				if (rebindControl != null)
				{
					rebindControl.IsNew = true;
					rebindControl.Size = 16;
					keybindSearchAction.Rebinds.Add(rebindControl);
				}
			}
			else
			{
				matchedRebindControl.InitFromActionRebind(args.Rebind);
			}
		}

		/// <summary>
		/// Builds one control for each rebind of the named action, and returns an empty list when
		/// no profile is set.
		/// </summary>
		private List<RebindControlViewModel> getRebindControls(string group, string action)
		{
			List<RebindControlViewModel> rebindControls = new List<RebindControlViewModel>();

			if (_currentProfile == null)
			{
				return rebindControls;
			}

			// Prefers the keybinding module's bindable action maps once the module is set,
			// otherwise uses the profile's own maps.
			var profileGroups = _keybindingModule != null ? _keybindingModule.ProfileManager.GetBindableActionMaps(_config) : _currentProfile.GetActionMaps();
			foreach (ActionMap profileGroup in profileGroups)
			{
				if (profileGroup.Name != group)
				{
					continue;
				}

				foreach (AlvoTro.SCXML.Action profileAction in profileGroup.Actions)
				{
					if (profileAction.Name != action)
					{
						continue;
					}

					foreach (Rebind rebind in profileAction.Rebinds)
					{
						RebindControlViewModel? rebindControlViewModel = RebindControlViewModel.Construct(profileGroup.Name, profileAction.Name, rebind, _platform);

						if (rebindControlViewModel != null)
						{
							rebindControlViewModel.Size = 16;

							// Each control follows later changes to this action in the current
							// profile.
							rebindControlViewModel.SubscribeProfileChanges(_currentProfile, group, action);
							rebindControls.Add(rebindControlViewModel);
						}
					}
				}
			}

			return rebindControls;
		}

		private void RemoveSuggestedAction(KeybindSearchAction item)
		{
			SuggestedActions.Remove(item);
		}

		private void RemoveMatchingAction(KeybindSearchAction item)
		{
			MatchingActions.Remove(item);
		}

		/// <summary>
		/// Group and Action hold internal names used for lookups and rebind matching, while Title
		/// and GroupTitle hold display text.
		/// </summary>
		public class KeybindSearchAction : ViewModelBase
		{
			public ObservableCollection<RebindControlViewModel> Rebinds { get; set; } = new ObservableCollection<RebindControlViewModel>();
			public string HelperText { get; set; } = "";
			public string? Title { get; set; }
			public string Group { get; set; }
			public string GroupTitle { get; set; }
			public string? Action { get; set; }

			public KeybindSearchAction(string? title, string groupTitle, string group, string? action, IPlatform platform) : base(platform)
			{
				this.Title = title;
				this.Group = group;
				this.GroupTitle = groupTitle;
				this.Action = action;
			}
		}

		public class KeybindSearchVehicle : ViewModelBase
		{
			public VehicleMetaData Vehicle { get; set; }
			/// <summary>
			/// Set by whoever creates the object; FilterVehicles uses the manufacturer and model
			/// separated by a space.
			/// </summary>
			public string Name { get; set; } = "";

			public KeybindSearchVehicle(VehicleMetaData vehicle, IPlatform platform) : base(platform)
			{
				this.Vehicle = vehicle;
			}
		}

		public class Vehicle
		{
			public string Manufacturer = "";
			public string Model = "";

			public Vehicle(string manufacturer, string model)
			{
				this.Manufacturer = manufacturer;
				this.Model = model;
			}
		}

		public class KeybindSearchButton : ViewModelBase
		{
			public string Name { get; set; } = "";
			/// <summary>
			/// Worked out from KeyLabel.Device on every read rather than stored.
			/// </summary>
			public string Device
			{
				get
				{
					return getDevice();
				}
			}
			public InterfaceType DeviceType
			{
				get
				{
					return getDeviceType();
				}
			}

			public LocalizationService.KeyLabel KeyLabel { get; set; }

			public KeybindSearchButton(string name, LocalizationService.KeyLabel label, IPlatform platform) : base(platform)
			{
				this.Name = name;
				this.KeyLabel = label;
			}

			/// <summary>
			/// Joystick is a substring test and the others are exact matches; any other device text
			/// gives the enum's default value.
			/// </summary>
			private InterfaceType getDeviceType()
			{
				if (KeyLabel.Device.Contains("joystick"))
				{
					return InterfaceType.Joystick;
				}
				if (KeyLabel.Device == "keyboard")
				{
					return InterfaceType.Keyboard;
				}
				if (KeyLabel.Device == "mouse")
				{
					return InterfaceType.Mouse;
				}
				if (KeyLabel.Device == "control_pad")
				{
					return InterfaceType.Gamepad;
				}

				return default;
			}

			private string getDevice()
			{
				if (KeyLabel.Device.Contains("joystick"))
				{
					try
					{
						// Captures the single digit right after the letters and underscores, so
						// "joystick_2" gives 2 and "joystick12" gives 1. With no digit, matches[0]
						// throws and the catch returns plain "Joystick"; a digit of 0 also ends as
						// "Joystick".
						Regex regex = new Regex(@"[a-z_]+(\d)");
						MatchCollection matches = regex.Matches(KeyLabel.Device);

						int deviceNumber = 0;
						int.TryParse(matches[0].Groups[1].Value, out deviceNumber);

						if (deviceNumber > 0)
						{

							return $"Joystick {deviceNumber}";
						}
					}
					catch
					{
					}
					return "Joystick";
				}

				if (KeyLabel.Device == "control_pad")
				{
					return "Gamepad";
				}

				// Other devices get a capital first letter, lose everything from the first '(' on
				// and are trimmed, so "keyboard (x)" becomes "Keyboard"; FilterButtons compares
				// against these texts.
				string device = KeyLabel.Device.Substring(0, 1).ToUpper() + KeyLabel.Device.Substring(1);

				if (device.Contains('(', StringComparison.CurrentCulture))
				{
					device = device.Substring(0, device.IndexOf('('));
				}

				return device.Trim();
			}
		}

		/// <summary>
		/// Per-device suggestion buckets filled by FilterButtons; ClearAll empties all four before
		/// each refill.
		/// </summary>
		public class SuggestedButtonResults
		{
			public ObservableCollection<KeybindSearchButton> JoystickButtons { get; set; } = new ObservableCollection<KeybindSearchButton>();
			public ObservableCollection<KeybindSearchButton> KeyboardButtons { get; set; } = new ObservableCollection<KeybindSearchButton>();
			public ObservableCollection<KeybindSearchButton> MouseButtons { get; set; } = new ObservableCollection<KeybindSearchButton>();
			public ObservableCollection<KeybindSearchButton> GamepadButtons { get; set; } = new ObservableCollection<KeybindSearchButton>();

			public void ClearAll()
			{
				JoystickButtons.Clear();
				KeyboardButtons.Clear();
				MouseButtons.Clear();
				GamepadButtons.Clear();
			}
		}
	}
}
