/*
 * Holds one profile and derives binding views from it. SetProfile indexes each action's rebind
 * list by action map and action name. That index feeds rebind lookups and the collision reports,
 * which group complete rebinds by input string, either overall or per action state from the
 * config. GetBindableActionMaps builds and caches an action map list ordered by the config's
 * bindable groups and filled with config defaults; lookup of actions by rebind reads that cache.
 * When the profile reports a removed rebind, the config default for that device kind is written
 * back.
 */
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Platform;
using AlvoTro.SCXML;

using System;
using System.Collections.Generic;
using System.Linq;
using Action = AlvoTro.SCXML.Action;

namespace AlvoTro.Keybinding;

public class ProfileManager
{
	public Profile? Profile
	{
		get
		{
			return _profile;
		}
	}
	public bool IsLoaded { get; set; } = false;

	public bool IsDefault
	{
		get
		{
			return (_profile == null || _profile.IsDefaultProfile);
		}
	}

	private Profile? _profile;
	private IPlatform? _platform;
	/// <summary>
	/// Maps a map name to an action name to that action's own Rebinds list; SetProfile rebuilds it,
	/// and GetRebinds and the collision methods read it.
	/// </summary>
	private Dictionary<string, Dictionary<string, List<Rebind>>> _rebindDictionary = new Dictionary<string, Dictionary<string, List<Rebind>>>();
	/// <summary>
	/// Cache for GetBindableActionMaps; an empty list means it has not been built yet.
	/// </summary>
	private List<ActionMap> _bindableActionMaps = new List<ActionMap>();

	public ProfileManager(IPlatform platform, Profile? profile = null)
	{
		_platform = platform;
		if (profile != null)
		{
			SetProfile(profile);
		}
	}

	public void SetProfile(Profile profile)
	{
		if (_profile != null)
		{
			// Detach from the previous profile so its rebind events stop reaching this manager.
			_profile.ProfileRebindComplete -= profileRebindCompleteEventHandler;
		}

		_profile = profile;
		_profile.ProfileRebindComplete += profileRebindCompleteEventHandler;
		IsLoaded = (profile != null);
		int actionMapCount = 0;
		int actionCount = 0;
		int rebindCount = 0;
		// Clearing the cache makes the next GetBindableActionMaps call rebuild it from the new
		// profile.
		_bindableActionMaps.Clear();
		_rebindDictionary.Clear();

		// Any exception while walking the maps is swallowed, and the index keeps whatever was
		// added before it.
		try
		{
			foreach (var actionMap in _profile.GetActionMaps())
			{
				actionMapCount++;
				string actionMapName = actionMap.Name;
				Dictionary<string, List<Rebind>> actionDictionary = new Dictionary<string, List<Rebind>>();
				foreach (var action in actionMap.Actions)
				{
					actionCount++;
					string actionName = action.Name;
					// The action's own list, so rebinds set or removed later are read here too.
					List<Rebind> rebindList = action.Rebinds;
					rebindCount += rebindList.Count;
					// When two actions or two maps share a name, the first one's entry is kept and
					// later ones are not indexed, though their rebinds are still counted.
					if (!actionDictionary.ContainsKey(action.Name))
					{
						actionDictionary.Add(action.Name, rebindList);
					}
				}
				if (!_rebindDictionary.ContainsKey(actionMap.Name))
				{
					_rebindDictionary.Add(actionMap.Name, actionDictionary);
				}
			}
		}
		catch (Exception)
		{

		}
	}

	/// <summary>
	/// When a rebind is removed, the config default for that device kind is put back. A mouse
	/// default (mouse1, maxis_x) sits in the keyboard column and goes back with the mo1_ prefix.
	/// Other kinds, and a joystick, gamepad or mouse without a default, get nothing.
	/// </summary>
	private void profileRebindCompleteEventHandler(object? sender, ProfileRebindEventArgs args)
	{
		// The config entry is looked up by the event's action and map names; without one, nothing
		// is restored.
		var bindableAction = _platform.Config.GetBindableActionFromName(args.Action, args.ActionMap);
		if (args.Removed && bindableAction != null)
		{
			Rebind? rebind = null;
			switch (args.Rebind.Type)
			{
				case InterfaceType.Keyboard:
					rebind = Rebind.Construct("kb1_" + bindableAction.DefaultKeyboard);
					break;
				case InterfaceType.Mouse:
					// The mouse defaults sit in the keyboard column (mouse1, maxis_x); they go back on
					// the mouse, not over the keyboard's binding.
					if (bindableAction.DefaultKeyboard?.StartsWith("mouse") == true || bindableAction.DefaultKeyboard?.StartsWith("maxis") == true)
						rebind = Rebind.Construct("mo1_" + bindableAction.DefaultKeyboard);
					break;
				case InterfaceType.Joystick:
					if (!string.IsNullOrEmpty(bindableAction.DefaultJoystick))
						rebind = Rebind.Construct("js1_" + bindableAction.DefaultJoystick);
					break;
				case InterfaceType.Gamepad:
					if (!string.IsNullOrEmpty(bindableAction.DefaultGamepad))
						rebind = Rebind.Construct("gp1_" + bindableAction.DefaultGamepad);
					break;
			}

			if (rebind != null)
			{
				// The restored rebind is flagged as a default before it is set on the current
				// profile.
				rebind.IsDefaultKeybind = true;
				_profile?.SetRebind(args.ActionMap, args.Action, rebind, true);
			}

		}
	}

	public List<ActionMap> GetBindableActionMaps(Config.Config config)
	{
		// The cache is built once per profile; later calls return it whatever config is passed.
		if (_bindableActionMaps.Count == 0 && _profile != null)
		{
			_bindableActionMaps = loadBindableActionMaps(_profile, config);
		}
		return _bindableActionMaps;
	}

	/// <summary>
	/// Orders the maps by the config's bindable groups and puts each profile map without a matching
	/// group back after the group at its old profile position. Example: profile maps [A, X, B] with
	/// groups [A, B] give X index 1; the loop adds A, then B, then X, giving [A, B, X]. A leftover
	/// map whose profile index is not below the group count is not included. SortAndMerge reorders
	/// matching profile maps in place, so the profile's own objects change.
	/// </summary>
	private static List<ActionMap> loadBindableActionMaps(Profile profile, Config.Config config)
	{
		List<ActionMap> actionMaps = profile.GetActionMaps();
		List<BindableGroup> bindableGroups = config.GetBindableGroups();
		Dictionary<int, ActionMap> ignoredActionMaps = new Dictionary<int, ActionMap>();
		int index = 0;
		foreach (ActionMap actionMap in actionMaps)
		{
			bool ignored = true;
			foreach (BindableGroup bindableGroup in bindableGroups)
			{
				if (bindableGroup.Name == actionMap.Name)
				{
					ignored = false;
				}
			}
			if (ignored)
			{
				ignoredActionMaps.Add(index, actionMap);
			}
			index++;
		}

		List<ActionMap> bindableActionMaps = new List<ActionMap>();
		index = 0;
		foreach (var bindableGroup in bindableGroups)
		{
			ActionMap? actionMap = null;
			foreach (var am in actionMaps)
			{
				if (bindableGroup.Name == am.Name)
				{
					actionMap = am;
					break;
				}
			}
			if (actionMap != null)
			{
				SortAndMerge(actionMap, bindableGroup);
				bindableActionMaps.Add(actionMap);
			}
			else
			{
				// A group that is absent from the profile gets a new map built only from config
				// defaults.
				bindableActionMaps.Add(getActionMapFromBindableGroup(bindableGroup));
			}


			if (ignoredActionMaps.ContainsKey(index))
			{
				bindableActionMaps.Add(ignoredActionMaps[index]);
			}

			index++;
		}

		return bindableActionMaps;
	}

	/// <summary>
	/// Appends the group actions the map lacks and removes actions the group does not list, noting
	/// their indices. It then moves each group action to its group position and reinserts the
	/// removed ones at the noted indices. Example: actions [c, z, a] with group [a, b, c]: b is
	/// appended, giving [c, z, a, b]; z at index 1 is removed; the moves give [a, b, c];
	/// reinserting z gives [a, z, b, c].
	/// </summary>
	private static void SortAndMerge(ActionMap actionMap, BindableGroup bindableGroup)
	{
		//Sort based on bindable actions list
		Dictionary<int, Action> removedActionMaps = new Dictionary<int, Action>();

		for (int i = 0; i < bindableGroup.Actions.Count; i++)
		{
			bool found = false;
			foreach (var action in actionMap.Actions)
			{
				if (action.Name == bindableGroup.Actions[i].Name)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				actionMap.Actions.Add(getActionFromBindableAction(bindableGroup.Actions[i]));
			}
		}

		for (int i = 0; i < actionMap.Actions.Count; i++)
		{
			bool found = false;
			foreach (var bindableAction in bindableGroup.Actions)
			{
				if (actionMap.Actions[i].Name == bindableAction.Name)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				removedActionMaps.Add(i, actionMap.Actions[i]);
			}
		}

		foreach (var removed in removedActionMaps)
		{
			var (key, value) = removed;
			var action = value;
			actionMap.Actions.Remove(action);
		}

		for (int i = 0; i < bindableGroup.Actions.Count; i++)
		{
			for (int j = 0; j < actionMap.Actions.Count; j++)
			{
				if (actionMap.Actions[j].Name == bindableGroup.Actions[i].Name)
				{
					// Remove then Insert at i shifts the actions in between by one; positions
					// below i already hold earlier group actions, so they stay in place.
					if (i != j)
					{
						var action = actionMap.Actions[j];
						actionMap.Actions.Remove(action);
						actionMap.Actions.Insert(i, action);
					}
				}
			}
		}

		foreach (var removed in removedActionMaps)
		{
			var (key, value) = removed;
			int index = key;
			var action = value;
			actionMap.Actions.Insert(index, action);
		}
	}

	private static ActionMap getActionMapFromBindableGroup(BindableGroup bindableGroup)
	{
		ActionMap actionMap = new ActionMap();
		actionMap.Name = bindableGroup.Name;
		foreach (var bindableAction in bindableGroup.Actions)
		{
			actionMap.Actions.Add(getActionFromBindableAction(bindableAction));
		}
		return actionMap;
	}

	/// <summary>
	/// Each non-null default becomes a rebind with the kb1_, js1_ or gp1_ prefix; only null is
	/// skipped, so an empty default still adds a rebind.
	/// </summary>
	private static Action getActionFromBindableAction(BindableAction bindableAction)
	{
		Action action = new Action();
		action.Name = bindableAction.Name;

		if (bindableAction.DefaultKeyboard != null)
		{
			action.Rebinds.Add(Rebind.Construct("kb1_" + bindableAction.DefaultKeyboard));
		}
		if (bindableAction.DefaultJoystick != null)
		{
			action.Rebinds.Add(Rebind.Construct("js1_" + bindableAction.DefaultJoystick));
		}
		if (bindableAction.DefaultGamepad != null)
		{
			action.Rebinds.Add(Rebind.Construct("gp1_" + bindableAction.DefaultGamepad));
		}

		return action;
	}

	public Rebind[] GetRebinds(string groupName, string actionName)
	{
		if (_rebindDictionary.ContainsKey(groupName) && _rebindDictionary[groupName].ContainsKey(actionName))
		{
			// Returns a copy, so callers cannot change the indexed list; an unknown map or action
			// gives an empty array.
			return _rebindDictionary[groupName][actionName].ToArray();
		}
		return Array.Empty<Rebind>();
	}

	/// <summary>
	/// Actions without states go under the empty-string key. Every state an action lists must
	/// appear in states, or the indexer throws KeyNotFoundException; a repeated entry in states
	/// makes Add throw.
	/// </summary>
	public Dictionary<string, List<BindableAction>> SortBindableActionsByState(IEnumerable<BindableAction> bindableActions, IEnumerable<string> states)
	{
		Dictionary<string, List<BindableAction>> stateDictionary = new Dictionary<string, List<BindableAction>>();
		stateDictionary.Add(string.Empty, new List<BindableAction>());
		foreach (var state in states)
		{
			stateDictionary.Add(state, new List<BindableAction>());
		}

		foreach (var bindableAction in bindableActions)
		{
			if (bindableAction.States == null || bindableAction.States.Length == 0)
			{
				stateDictionary[string.Empty].Add(bindableAction);
			}
			else
			{
				foreach (var state in bindableAction.States)
				{
					stateDictionary[state].Add(bindableAction);
				}
			}
		}

		return stateDictionary;
	}

	public List<BindableAction> GetBindableActionsFromRebind(Rebind rebind, Config.Config config)
	{
		List<BindableAction> bindableActions = new List<BindableAction>();
		// Reads the cached bindable maps, so it finds nothing until GetBindableActionMaps has run;
		// an action with several rebinds on the same input is added once per match.
		foreach (var actionMap in _bindableActionMaps)
		{
			foreach (var action in actionMap.Actions)
			{
				foreach (var r in action.Rebinds)
				{
					if (r.Input == rebind.Input)
					{
						BindableAction? bindableAction = config.GetBindableActionFromName(action.Name, actionMap.Name);
						if (bindableAction != null)
						{
							bindableActions.Add(bindableAction);
						}
					}
				}
			}
		}
		return bindableActions;
	}

	public List<BindableAction> GetCollisions(Rebind rebind, Config.Config config)
	{
		List<BindableAction> bindableActions = new List<BindableAction>();
		var affectedBindableActions = GetBindableActionsFromRebind(rebind, config);
		if (affectedBindableActions.Count() == 0)
		{
			return bindableActions;
		}

		// Only actions in the same state bucket collide. Example: matches P with no states and Q
		// with state s fill bucket "" with P and bucket s with Q, so nothing is returned. Two
		// actions that both list s are both returned, and an action in several colliding states
		// appears more than once.
		var stateDictionary = SortBindableActionsByState(affectedBindableActions, Config.Config.ActionStates);
		foreach (var state in stateDictionary)
		{
			if (state.Value.Count > 1)
			{
				foreach (BindableAction bindableAction in state.Value)
				{
					bindableActions.Add(bindableAction);
				}
			}
		}

		return bindableActions;
	}

	public Dictionary<string, RebindCollision> GetStateRebindCollisions(Config.Config config)
	{
		Dictionary<string, RebindCollision> statesCollidingCombinations = new Dictionary<string, RebindCollision>();
		var groupedCombinations = getStateRebindCombinations(config);
		foreach (var kvp in groupedCombinations)
		{
			// For each state, keep only the inputs used by more than one distinct map and action
			// pair.
			Dictionary<string, RebindCollision> collidingCombinations = kvp.Value
				.Where(kv => kv.Value.Count > 1)
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			if (collidingCombinations.Count > 0)
			{
				foreach (var combination in collidingCombinations)
				{
					if (!statesCollidingCombinations.ContainsKey(combination.Key))
					{
						statesCollidingCombinations.Add(combination.Key, combination.Value);
					}
					else
					{
						// When the same input also collides in another state, that state's pairs
						// are merged into the entry from the first state, which changes that
						// RebindCollision object.
						statesCollidingCombinations[combination.Key].Add(combination.Value);
					}
				}
			}
		}
		return statesCollidingCombinations;
	}

	private Dictionary<string, Dictionary<string, RebindCollision>> getStateRebindCombinations(Config.Config config)
	{
		Dictionary<string, Dictionary<string, RebindCollision>> stateRebindCombinations = new();
		foreach (var state in Config.Config.ActionStates)
		{
			stateRebindCombinations[state] = new Dictionary<string, RebindCollision>();

			foreach (var actionMapKVP in _rebindDictionary)
			{
				string actionMap = actionMapKVP.Key;
				foreach (var actionKVP in actionMapKVP.Value)
				{
					string action = actionKVP.Key;
					BindableAction? bindableAction = config.GetBindableActionFromName(action, actionMap);
					// Actions without a config entry or without states take part in every state;
					// others take part only in the states they list.
					if (bindableAction == null || bindableAction.States == null || bindableAction.States.Length == 0 || bindableAction.States.Contains(state))
					{
						foreach (var rebind in actionKVP.Value)
						{
							// Incomplete rebinds are skipped; the first complete rebind seen for
							// an input becomes the collision's Rebind.
							if (rebind.IsComplete())
							{
								if (!stateRebindCombinations[state].ContainsKey(rebind.Input))
								{
									stateRebindCombinations[state][rebind.Input] = new RebindCollision(rebind);
								}
								stateRebindCombinations[state][rebind.Input].Add(actionMap, action);
							}
						}
					}
				}
			}
		}
		return stateRebindCombinations;
	}

	public Dictionary<string, RebindCollision> GetRebindCollisions()
	{
		var combinations = getRebindCombinations();
		// Ignores states: any input used by two distinct map and action pairs collides, even if
		// their states never overlap.
		return combinations.Where(kv => kv.Value.Count > 1).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	private Dictionary<string, RebindCollision> getRebindCombinations()
	{
		Dictionary<string, RebindCollision> rebindCombinations = new();
		foreach (var actionMapKVP in _rebindDictionary)
		{
			string actionMap = actionMapKVP.Key;
			foreach (var actionKVP in actionMapKVP.Value)
			{
				string action = actionKVP.Key;
				foreach (var rebind in actionKVP.Value)
				{
					if (rebind.IsComplete())
					{
						if (!rebindCombinations.ContainsKey(rebind.Input))
						{
							rebindCombinations[rebind.Input] = new RebindCollision(rebind);
						}
						rebindCombinations[rebind.Input].Add(actionMap, action);
					}
				}
			}
		}
		return rebindCombinations;
	}
}

/// <summary>
/// Collects the distinct map and action pairs that use one input; Count is the number of pairs, so
/// one action holding the same input twice counts once.
/// </summary>
public class RebindCollision
{
	public Rebind Rebind { get; private set; }
	private HashSet<Combination> _combinations = new();

	public RebindCollision(Rebind rebind)
	{
		Rebind = rebind;
	}

	public void Add(string groupName, string actionName, List<string>? states = null)
	{
		_combinations.Add(new Combination(groupName, actionName));
	}

	public void Add(RebindCollision rebindCollision)
	{
		//Ignores rebind

		foreach (var combination in rebindCollision._combinations)
		{
			_combinations.Add(combination);
		}
	}

	public bool Exists(Combination combination)
	{
		return _combinations.Contains(combination);
	}

	public List<Combination> GetCollidingCombinations(string groupName, string actionName, string state = "")
	{
		List<Combination> collisions = new List<Combination>();
		foreach (Combination combination in _combinations)
		{
			// Returns every pair other than the named one, so the asking action sees only the
			// others that use the input.
			if (!(combination.GroupName == groupName && combination.ActionName == actionName))
			{
				collisions.Add(combination);
			}
		}
		return collisions;
	}

	public int Count
	{
		get
		{
			return _combinations.Count;
		}
	}

	/// <summary>
	/// Value equality on both names, with a matching hash, lets the HashSet drop repeated pairs
	/// through the default equality comparer.
	/// </summary>
	public class Combination : IEquatable<Combination>
	{
		public string GroupName;
		public string ActionName;

		public Combination(string groupName, string actionName)
		{
			GroupName = groupName;
			ActionName = actionName;
		}

		public bool Equals(Combination? other)
		{
			if (other == null) return false;
			return GroupName == other.GroupName && ActionName == other.ActionName;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(GroupName, ActionName);
		}
	}
}

/// <summary>
/// Bundles a collision state, the rebind concerned and the affected actions.
/// </summary>
public class RebindCollisionEventArgs
{
	public RebindCollisionState State;
	public Rebind Rebind;
	public HashSet<BindableAction> AffectedBindableActions;

	public RebindCollisionEventArgs(RebindCollisionState state, Rebind rebind, HashSet<BindableAction> affectedActions)
	{
		State = state;
		Rebind = rebind;
		AffectedBindableActions = affectedActions;
	}
}
