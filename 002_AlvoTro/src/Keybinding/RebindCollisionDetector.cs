using AlvoTro.Config;
using AlvoTro.Platform;
using AlvoTro.SCXML;

namespace AlvoTro.Keybinding;

/// <summary>
/// Keeps, per game state, which bindable actions share the same input, so an input bound to two or
/// more actions in one state is reported as a collision. Actions with no states fall under the
/// empty-string state.
/// </summary>
public class RebindCollisionDetector
{
	/// <summary>
	/// Global events for collision detection
	/// </summary>
	public event RebindCollisionEventHandler CollisionDetected;
	public event RebindCollisionEventHandler CollisionResolved;

	private Profile _profile;
	private IPlatform _platform;
	private Config.Config _config;

	private List<ActionMap> _actionMaps = new ();
	/// <summary>
	/// Dictionary by state
	/// Example:
	///		""				-> BindableActions[]	// Always available
	///		"Player"		-> BindableActions[]	// Player only available
	///		"Vehicle"		-> BindableActions[]	// Vehicle only available
	///		"VehicleNCPOM"	-> BindableActions[]	// Vehicle only with NCPOM available
	/// </summary>
	private Dictionary<string, List<BindableAction>> _stateBindableActions = new ();
	/// <summary>
	/// Dictionary by ActionMap
	/// Example:
	///		"spaceship_movement" -> { "v_align_yaw" -> BindableAction }
	/// </summary>
	private Dictionary<string, Dictionary<string, BindableAction>> _bindableActionDictionary = new ();
	/// <summary>
	/// Dictionary by state
	/// Example:
	///		""				-> { "js1_y" -> BindableAction[] }	// Always available
	///		"Player"		-> { "js1_y" -> BindableAction[] }	// Player only available
	///		"Vehicle"		-> { "js1_y" -> BindableAction[] }	// Vehicle only available
	///		"VehicleNCPOM"	-> { "js1_y" -> BindableAction[] }	// Vehicle only with NCPOM available
	/// </summary>
	private Dictionary<string, Dictionary<string, HashSet<BindableAction>>> _stateRebindDictionary = new ();

	/// <summary>
	/// Subscribes to the static Profile.ProfileLoaded event, so every instance stays subscribed for
	/// the life of the process; the rebind handler moves from the previous profile to each loaded
	/// one.
	/// </summary>
	public RebindCollisionDetector(Profile profile, IPlatform platform)
	{
		_profile = profile;
		_platform = platform;
		// When profile changes, load action maps and rebinds
		Profile.ProfileLoaded += (sender, args) =>
		{
			if (args.Success)
			{
				// The lambda parameter shadows the constructor's profile; the loaded profile
				// replaces the one passed in.
				var profile = sender as Profile;
				if (profile != null)
				{
					_profile.ProfileRebindComplete -= profileRebindCompleteEventHandler;
					_profile = profile;
					_profile.ProfileRebindComplete += profileRebindCompleteEventHandler;
					loadActionMaps();
					// Does nothing until loadStateBindableActions has filled the bindable action
					// dictionary, which happens on Initialize or a language load.
					loadStateRebinds();
				}
			}
		};
		// When config loaded, load bindable actions
		_platform.ConfigLoaded += (sender, args) =>
		{
			if (args.Success)
			{
				var platform = sender as IPlatform;
				if (platform != null)
				{
					_config = platform.Config;
				}
			}
		};
		// when language loaded, reload bindable actions and rebinds
		_platform.LanguageLoaded += (sender, args) =>
		{
			loadStateBindableActions();
			loadStateRebinds();
		};
		// Read now as well as on ConfigLoaded so Initialize can use the config before any load
		// event fires.
		_config = platform.Config;
	}

	/// <summary>
	/// Initialize the collision detector by loading action maps and bindable actions
	/// </summary>
	public void Initialize()
	{
		loadActionMaps();
		loadStateBindableActions();
	}

	#region Event Handlers

	/// <summary>
	/// Handle profile rebind events, to recompute state rebinds and get collisions
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="args"></param>
	private void profileRebindCompleteEventHandler(object sender, ProfileRebindEventArgs args)
	{
		var actionMapName = args.ActionMap;
		var actionName = args.Action;
		var rebind = args.Rebind;
		// The add or remove walks every state itself, so it runs once per rebind.
		if (_bindableActionDictionary.ContainsKey(actionMapName) && _bindableActionDictionary[actionMapName].ContainsKey(actionName))
		{
			if (args.Removed)
			{
				removeStateRebindBindableAction(rebind, actionMapName, actionName);
			}
			else
			{
				addStateRebindBindableAction(rebind, actionMapName, actionName);
				// A rebind that moved from another input also drops the action from the old
				// input, which may raise CollisionResolved there.
				if (args.From != null)
				{
					removeStateRebindBindableAction(args.From, actionMapName, actionName);
				}
			}
		}
	}

	#endregion Event Handlers

	#region Collision Detection API

	/// <summary>
	/// Get collision actions for a given rebind, actionMap and action
	/// </summary>
	/// <param name="rebind"></param>
	/// <param name="actionMap"></param>
	/// <param name="action"></param>
	/// <returns></returns>
	public List<BindableAction> GetCollisions(Rebind rebind, string actionMap, string action)
	{
		List<BindableAction> collisions = new ();
		BindableAction currentAction = null;
		if (_bindableActionDictionary.ContainsKey(actionMap) && _bindableActionDictionary[actionMap].ContainsKey(action))
		{
			currentAction = _bindableActionDictionary[actionMap][action];
		}
		// Find rebinds by actionMap and action and get collisions
		foreach (var (state, rebinds) in _stateRebindDictionary)
		{
			// Only inputs shared by at least two actions in a state count; a single binding is
			// never a collision.
			if (rebinds.ContainsKey(rebind.Input) && rebinds[rebind.Input].Count > 1)
			{
				foreach (var collision in rebinds[rebind.Input])
				{
					if (!collisions.Contains(collision))
					{
						// When the action being rebound is known, only states it belongs to are
						// searched; an unknown action or one with no states searches every state.
						if (currentAction == null || currentAction.States.Contains(state) || currentAction.States.Count() == 0)
						{
							collisions.Add(collision);
						}
					}
				}
			}
		}
		return collisions;
	}

	/// <summary>
	/// Get all BindableActions associated with a rebind
	/// </summary>
	/// <param name="rebind"></param>
	/// <returns></returns>
	public List<BindableAction> GetBindableActionsFromRebind(Rebind rebind)
	{
		var actions = new List<BindableAction>();
		foreach (var actionMap in _actionMaps)
		{
			foreach (var action in actionMap.Actions)
			{
				foreach (var actionRebind in action.Rebinds)
				{
					if (actionRebind.Input == rebind.Input && _bindableActionDictionary.ContainsKey(actionMap.Name) && _bindableActionDictionary[actionMap.Name].ContainsKey(action.Name))
					{
						actions.Add(_bindableActionDictionary[actionMap.Name][action.Name]);
					}
				}
			}
		}
		return actions;
	}

	#endregion Collision Detection API

	#region Helper Functions

	/// <summary>
	/// Sort a collection of bindable actions by state
	/// </summary>
	/// <param name="bindableActions"></param>
	/// <param name="states"></param>
	/// <returns></returns>
	public static Dictionary<string, List<BindableAction>> SortBindableActionsByState(IEnumerable<BindableAction> bindableActions, IEnumerable<string> states)
	{
		// The empty-string entry holds actions with no states. A state listed on an action but
		// missing from states throws KeyNotFoundException.
		var stateActions = new Dictionary<string, List<BindableAction>>();
		stateActions.Add(string.Empty, new ());
		foreach (var state in states)
		{
			stateActions.Add(state, new ());
		}
		foreach (var action in bindableActions)
		{
			if (action.States == null || action.States.Length == 0)
			{
				stateActions[string.Empty].Add(action);
			}
			else
			{
				foreach (var state in action.States)
				{
					stateActions[state].Add(action);
				}
			}
		}
		return stateActions;
	}

	#endregion Helper Functions

	#region Loaders

	/// <summary>
	/// Load action maps from the profile
	///		Should be called when the profile changes
	/// </summary>
	private void loadActionMaps()
	{
		_actionMaps.Clear();
		var keybindingModule = _platform.GetModule<KeybindingModule>();
		// The keybinding module's action maps are used when it is present; without it the
		// profile's own maps are used.
		_actionMaps = keybindingModule != null ? keybindingModule.ProfileManager.GetBindableActionMaps(_config) : _profile.GetActionMaps();
	}

	/// <summary>
	/// Load state rebinds
	///		Should be called whenever the profile or the language changes
	/// </summary>
	private void loadStateRebinds()
	{
		if (_bindableActionDictionary.Count == 0)
		{
			return; // cannot load state rebinds without bindable actions
		}
		// Rebuilt from scratch, so collisions from the previous profile or language never linger.
		_stateRebindDictionary.Clear();
		// Initialize dictionary with empty state
		_stateRebindDictionary.Add(string.Empty, new ());
		// Initialize dictionary with all states
		foreach (var state in Config.Config.ActionStates)
		{
			_stateRebindDictionary.Add(state, new ());
		}
		// Loop through all states and fill dictionary with rebinds
		foreach (var (state, stateRebinds) in _stateRebindDictionary)
		{
			// Find rebinds for the current state
			foreach (var actionMap in _actionMaps)
			{
				foreach (var action in actionMap.Actions)
				{
					foreach (var rebind in action.Rebinds)
					{
						if (_bindableActionDictionary.ContainsKey(actionMap.Name) && _bindableActionDictionary[actionMap.Name].ContainsKey(action.Name))
						{
							// An action with no states is added under every state, not just the
							// empty one, so it collides with any action in any state.
							if (_bindableActionDictionary[actionMap.Name][action.Name].States.Contains(state) || _bindableActionDictionary[actionMap.Name][action.Name].States.Count() == 0)
							{
								if (!stateRebinds.ContainsKey(rebind.Input))
								{
									stateRebinds.Add(rebind.Input, new ());
								}
								stateRebinds[rebind.Input].Add(_bindableActionDictionary[actionMap.Name][action.Name]);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Load bindable actions from the configuration
	///		should be called after loadActionMaps and when the language changes
	/// </summary>
	private void loadStateBindableActions()
	{
		 _stateBindableActions.Clear();
		 _bindableActionDictionary.Clear();
		// Must run after the config is set; _config is read without a null check.
		var bindableGroups = _config.GetBindableGroups();
		_stateBindableActions.Add(string.Empty, new ());
		foreach (var state in Config.Config.ActionStates)
		{
			_stateBindableActions.Add(state, new ());
		}
		foreach (var group in bindableGroups)
		{
			// Duplicate group names or duplicate action names within a group make Add throw.
			_bindableActionDictionary.Add(group.Name, new ());
			foreach (var action in group.Actions)
			{
				_bindableActionDictionary[group.Name].Add(action.Name, action);
				if (action.States == null || action.States.Length == 0)
				{
					_stateBindableActions[string.Empty].Add(action);
				}
				else
				{
					foreach (var state in action.States)
					{
						// A state not in Config.Config.ActionStates throws KeyNotFoundException
						// here.
						_stateBindableActions[state].Add(action);
					}
				}
			}
		}
	}

	#endregion Loaders

	#region Profile Binds Management

	/// <summary>
	/// Lazy add a rebind to all states containing the action
	/// </summary>
	/// <param name="rebind"></param>
	/// <param name="actionMapName"></param>
	/// <param name="actionName"></param>
	private void addStateRebindBindableAction(Rebind rebind, string actionMapName, string actionName)
	{
		if (!_bindableActionDictionary.ContainsKey(actionMapName) || !_bindableActionDictionary[actionMapName].ContainsKey(actionName))
		{
			return;
		}
		var action = _bindableActionDictionary[actionMapName][actionName];
		foreach (var (state, stateRebinds) in _stateRebindDictionary)
		{
			// Check if the action is in the state; one with no states is in every state, as on a load
			if (action.States.Contains(state) || action.States.Count() == 0)
			{
				if (!stateRebinds.ContainsKey(rebind.Input))
				{
					stateRebinds.Add(rebind.Input, new ());
				}
				stateRebinds[rebind.Input].Add(_bindableActionDictionary[actionMapName][actionName]);
				// Raised on every add that leaves two or more actions on the input in a state, so
				// a three-way clash raises it again.
				if (stateRebinds[rebind.Input].Count > 1)
				{
					CollisionDetected?.Invoke(this, new RebindCollisionEventArgs(RebindCollisionState.Collision, rebind, stateRebinds[rebind.Input]));
				}
			}
		}
	}

	/// <summary>
	/// Lazy remove a rebind from all states containing the action
	/// </summary>
	/// <param name="rebind"></param>
	/// <param name="actionMapName"></param>
	/// <param name="actionName"></param>
	private void removeStateRebindBindableAction(Rebind rebind, string actionMapName, string actionName)
	{
		if (!_bindableActionDictionary.ContainsKey(actionMapName) || !_bindableActionDictionary[actionMapName].ContainsKey(actionName))
		{
			return;
		}
		foreach (var (state, stateRebinds) in _stateRebindDictionary)
		{
			if (stateRebinds.ContainsKey(rebind.Input))
			{
				stateRebinds[rebind.Input].Remove(_bindableActionDictionary[actionMapName][actionName]);
				// Raised whenever fewer than two actions remain, even if the input never collided
				// before.
				if (stateRebinds[rebind.Input].Count < 2)
				{
					CollisionResolved?.Invoke(this, new RebindCollisionEventArgs(RebindCollisionState.Solved, rebind, stateRebinds[rebind.Input]));
				}
			}
		}
	}

	#endregion Profile Binds Management
}
