using AlvoTro.Device;
using AlvoTro.Errors;
using AlvoTro.Platform;
using AlvoTro.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
namespace AlvoTro.SCXML
{
    public class Profile : ICloneable
    {
        private XmlDocument root;

        /// <summary>
        /// The profile name given to profiles created from the default profile
        /// </summary>
        public const string DEFAULT_PROFILE_NAME = "controls copy";

        /// <summary>
        /// The default profile holding the default keybinds of the game
        /// </summary>
        private static Profile _defaultProfile;

        /// <summary>
        /// [Singleton]
        /// The currently loaded profile
        /// </summary>
        public static Profile Instance { get; private set; } = new Profile();

        /// <summary>
        /// Platform wrapper used for file checks and logging
        /// </summary>
        [XmlIgnore]
        public static IPlatform Platform { get; set; } = new EmptyPlatform();


        //events
        /// <summary>
        /// Event occurs when a profile has been loaded
        /// </summary>
        public static event ProfileEventHandler ProfileLoaded;
        /// <summary>
        /// Event occurs when a profile has been saved
        /// </summary>
        public static event ProfileEventHandler ProfileSaved;
        /// <summary>
        /// Event that occurs when the profile has had something changed or unchanged - profile change - profile has or has not unsaved changes
        /// </summary>
        public event OnProfileChangedEventHandler ProfileChanged;
        /// <summary>
        /// Event that occurs when a new keybind has been set 
        /// </summary>
        public event ProfileRebindEventHandler ProfileRebindComplete;


        /// <summary>
        /// The name of the Star Citizen profile 'profileName' property under <ActionMaps>
        /// </summary>
        public string ProfileName
        {
            get { return profileName; }
            set
            {
                profileName = value;

                if (ProfileChanged != null)
                    if (this == Instance)
                    {
                        IsChanged = true;
                        IsDefaultProfile = false;
                        ProfileChanged(this, new ProfileChangedEventArgs("ProfileName", value));
                    }
            }
        }
        /// <summary>
        /// True if this profile is representing the default profile - the default keybinds of all devices availiable in the game
        /// </summary>
        public bool IsDefaultProfile { get; set; }

        /// <summary>
        /// True if there are unsaved changes to the profile. This means either changes to the profile name, keybind, description or other
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Name of the profile under Star Citizen
        /// </summary>
        private string profileName = string.Empty;

        private string _description = "";
        /// <summary>
        /// The description of the profile that is placed under the install's /USER/Client/0/profiles/default/layout.xml
        /// </summary>
        public string Description
        {
            get{ return _description; }
            set 
            {
                _description = value;

                if (ProfileChanged != null)
                    if (this == Instance)
                    {
                        IsChanged = true;
                        IsDefaultProfile = false;
                        ProfileChanged(this, new ProfileChangedEventArgs("Description", value));
                    }
            }
        }

        private string _version = "";
        /// <summary>
        /// The version of the StarCitizen profile
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;

                if (ProfileChanged != null)
                    if (this == Instance)
                    {
                        IsChanged = true;
                        IsDefaultProfile = false;
                        ProfileChanged(this, new ProfileChangedEventArgs("Version", value));
                    }
            }
        }


        /// <summary>
        /// A Unique ID to identify the profile
        /// </summary>
        private int _quarebexId = 0;

        /// <summary>
        /// A Unique ID to identify the profile
        /// </summary>
        public int QUAREBEXId
        {
            get { return _quarebexId; }
            set { _quarebexId = value; }
        }

        private List<DeviceInstance> instances { get; set; } = new List<DeviceInstance>();

        private List<DeviceOptions> deviceoptions { get; set; } = new List<DeviceOptions>();

        /// <summary>
        /// All the actionmaps of this profile
        /// </summary>
        private List<ActionMap> actionMaps { get; set; } = new List<ActionMap>();
        /// <summary>
        /// Devices that were detected
        /// </summary>
        private List<DeviceInstance> foundDevices { get; set; } = new List<DeviceInstance>();
        /// <summary>
        /// Devices that were expected to be use for this profile, but is not detected.
        /// </summary>
        private List<DeviceInstance> missingDevices { get; set; } = new List<DeviceInstance>();
        /// <summary>
        /// Devices that were detected, but is not expected to be used for this profile
        /// </summary>
        private List<IDevice> unknownDevices { get; set; } = new List<IDevice>();
        /// <summary>
        /// Devices that is eligible to be used with this profile - means that it has either keybindings or device options
        /// </summary>
        private List<DeviceInstance> eligibleDevices = new List<DeviceInstance>();


        /// <summary>
        /// The path where the current profile is beeing written to and read from
        /// </summary>
        public string WritePath { get; private set; } = "";
        /// <summary>
        /// Dictonary for matching Star Citizen device <DeviceInstance> to detected devices
        /// </summary>
        private Dictionary<IDevice, DeviceInstance> deviceToInstanceMap = new Dictionary<IDevice, DeviceInstance>();

 




        public Profile()
        {
            root = new XmlDocument();
        }


        /// <summary>
        /// Reads a file and extracts the the nescessary information that make out a Star Citizen profile
        /// </summary>
        /// <param name="path">A file path to a profile - operation affects the profile instance</param>
        /// <exception cref="FileLoadException">File is not an .xml file</exception>
        /// <exception cref="FileNotFoundException">File not found</exception>
        public static void Read(string path)
        {
            if (Path.GetExtension(path) != ".xml")
                throw new FileLoadException("Supplied file was not a XML file");
          
            if (!Platform.FileExists(path))
                throw new FileNotFoundException(path);

            using (Stream stream = File.Open(path, System.IO.FileMode.Open, FileAccess.Read))
            {
                Platform.Debug("Reading profile from stream: " + path, LogType.Data, LogLevel.Normal);
                
                Read(stream, path);
            }
        }
        /// <summary>
        /// Loads the default profile. The default profile only includes actions from the various device types but not any of their keybinds. This is what the profile is equal to after having gone through the 'Reset Bindings' option under options of the profile.
        /// </summary>
        public static void LoadDefault()
        {
            Platform.Debug("Loading default profile", LogType.Data, LogLevel.Normal);
            if (_defaultProfile != null)
            {
                // Callers always override the " copy" name that Clone gives, replacing it with
                // DEFAULT_PROFILE_NAME.
                Instance = (Profile)_defaultProfile.Clone();
                // ProfileChanged on the fresh clone has no subscribers, so this does not mark the
                // profile as changed. IsDefaultProfile stays true because it is set afterwards.
                Instance.ProfileName = DEFAULT_PROFILE_NAME;
                Instance.IsDefaultProfile = true;

                if (ProfileLoaded != null)
                {
                    Platform.Debug("Signal ProfileLoaded", LogType.Data, LogLevel.High);
                    ProfileLoaded(Instance, new ProfileEventArgs(true, Operation.Loaded, string.Empty));
                    Platform.Debug("Signal ProfileLoaded Complete", LogType.Data, LogLevel.High);
                }
            }
            else
            {
                Platform.Debug("Cannot load Default profile. Default profile is missing", LogType.Data, LogLevel.Normal);
            }
        }

        /// <summary>
        /// Returns a template profile
        /// </summary>
        /// <returns></returns>
        public static Profile CreateFromDefault()
        {
            Profile profile;

            if (_defaultProfile != null)
            {
                Platform.Debug("Creating profile from from default profile", LogType.Data, LogLevel.Normal);
                profile = (Profile)_defaultProfile.Clone();
            }
            else {
                Platform.Debug("Creating empty profile", LogType.Data, LogLevel.Normal);

                profile = new Profile();
            }

            profile.ProfileName = DEFAULT_PROFILE_NAME;
            profile.IsDefaultProfile = true;

            return profile;
        }


        public static void ReadDefault(Stream stream)
        {
            Platform.Debug("Reading default profile from stream", LogType.Data, LogLevel.Normal);

            // This only replaces the template. Instance is not touched, and ProfileLoaded is not
            // raised.
            _defaultProfile = read(stream);

            foreach (var am in _defaultProfile.actionMaps)
            {
                foreach (var ac in am.Actions)
                {
                    foreach (var re in ac.Rebinds)
                    {
                        // Marking every rebind as default lets SaveProfileXml leave these rebinds
                        // out of saved files.
                        re.IsDefaultKeybind = true;
                    }
                }
            }
        }
        /// <summary>
        /// Parses a stream and extracts necessary data into a Star Citizen profile object.
        /// This operation affects the profile instance - resetting any modifications, options and other to be parsed from a new data object
        /// </summary>
        /// <param name="stream"></param>
        /// <exception cref="IO"></exception>"
        public static void Read(Stream stream, string path)
        {
            // Instance is replaced before the default merge. addDefaultKeybinds works on Instance,
            // not on the object it is called on, so this order matters.
            Instance = read(stream);
            // When no default profile has been read yet, nothing is merged.
            Instance.addDefaultKeybinds();
            // The setters run during extract may set IsChanged. Clearing it here means a file that
            // was just read counts as unsaved-free.
            Instance.IsChanged = false;
            Instance.WritePath = path;


            if (ProfileLoaded != null)
                ProfileLoaded.Invoke(Instance, new ProfileEventArgs(true, Operation.Loaded, path));
        }
        private static Profile read(Stream stream)
        {
            XmlDocument doc = new XmlDocument();

            Platform.Debug("Reading XML stream", LogType.Data, LogLevel.High);
            
            doc.Load(stream);

            Platform.Debug("Validating", LogType.Data, LogLevel.Normal);

            Profile.validate(doc);

            // extract must run after root is set, because every extract step queries root.
            Profile profile = new Profile() { root = doc };

            
            // detectEligibleDevices runs inside extract, so reading a profile queries the detected
            // hardware through DeviceDetector.
            profile.extract();

            Platform.Debug("Extracting profile", LogType.Data, LogLevel.High);

            return profile;
        }
        /// <summary>
        /// Parses a stream and extracts necessary data into a Star Citizen profile object.
        /// This operation does not affect the profile instance - instead it returns a seperate profile object.
        /// This does not set the write path, therefore the returned profile instance must be written to a path instead of using the default path.
        /// </summary>
        /// <param name="stream"></param>
        /// <exception cref="IO"></exception>"
        public static Profile Load(Stream stream)
        {
            Platform.Debug("Load profile from stream", LogType.Data, LogLevel.High);
                
            return Profile.read(stream);
        }

        private void addDefaultKeybinds()
        { 
            if (Profile._defaultProfile != null)
            {
                // added is only counted and never read.
                int added = 0;

                foreach (ActionMap am in Profile._defaultProfile.actionMaps)
                {
                    // A map missing here is cloned in whole, with all its rebinds flagged as
                    // default. Existing maps are merged action by action, and existing actions
                    // rebind by rebind.
                    if (!Instance.AddActionMapIfMissing(am))
                    {
                        // ActionMap already exists
                        foreach (var ac in am.Actions)
                        {
                            if (!Instance.AddActionIfMissing(am.Name, ac))
                            {
                                foreach (var re in ac.Rebinds)
                                {
                                    // This flags the default profile's own Rebind object before it
                                    // is added. The added rebind is the same object as in the
                                    // default profile, not a copy.
                                    re.IsDefaultKeybind = true;

                                    // AddRebindIfMissing adds a rebind only when the action has no
                                    // rebind with the same device prefix, for example "js1_". A
                                    // user's binding on that device therefore wins over the
                                    // default.
                                    if (Instance.AddRebindIfMissing(am.Name, ac.Name, re))
                                    {
                                        added++;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        private bool checkIfDefaultKeybind(string actionMap, string action, Rebind rebind)
        {
            Rebind defaultKeybind = GetDefaultSubstitute(actionMap, action, rebind);

            // With no default substitute, this compares against null and is true only when
            // rebind.Value is itself null.
            return rebind.Value == defaultKeybind?.Value;
        }

        private static void validate(XmlDocument doc)
        {
            // FirstChild must be the ActionMaps element. A file that starts with an XML
            // declaration or a comment has a different FirstChild and is rejected.
            if (doc.FirstChild==null || doc.FirstChild.Name != "ActionMaps" ||doc.FirstChild.ChildNodes.Count == 0)
            {
                throw new InvalidStarCitizenLayout();
            }
        }

        /// <summary>
        /// Returns the XML data as a XMLDocument object. This acts a read-only copy - it doesn't alter the object that extracted the information from.
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetDoc()
        {
            XmlDocument doc = new XmlDocument();

            // When the root has no ActionMaps node, an empty document is returned, and callers
            // that select "/ActionMaps" get null.
            var node = root.SelectSingleNode("/ActionMaps");

            if (node == null)
                return doc;

            //Copy xml root node into new xml document
            var actionMapsNode = doc.ImportNode(node, true);

            //Add the root node to the document
            doc.AppendChild(actionMapsNode);
           
            return doc;
        }

        /// <summary>
        /// Set the write path of the profile.
        /// </summary>
        /// <param name="path"></param>
        public void SetWritePath(string path)
        {
            // A bare file name has an empty directory name, and Directory.Exists returns false for
            // it, so the path is ignored silently. All failures here return silently and leave
            // WritePath unchanged.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                return;

            string filepath = Path.GetFullPath(path).Trim();

            if (string.IsNullOrEmpty(filepath))
                return;

            if (Path.GetExtension(filepath) != ".xml")
                return;

            // The path is stored as given, not as the trimmed full path that was checked.
            WritePath = path;

            IsDefaultProfile = false;

            // Unlike the property setters, this fires for any profile, not only the Instance, and
            // it does not set IsChanged.
            if(ProfileChanged != null)
                ProfileChanged(this, new ProfileChangedEventArgs("WritePath", path));
        }
        /// <summary>
        /// Returns true if the profile has a path to write and read from.
        /// </summary>
        /// <returns></returns>
        public bool HasWritePath()
        {
            return !string.IsNullOrEmpty(WritePath);
        }

        /// <summary>
        /// Returns the current write path of the profile
        /// </summary>
        /// <returns></returns>
        public string GetWritePath()
        {
            return WritePath;
        }

        /// <summary>
        /// Write changes made to the profile to a file. If no file path is supplied the profile will write to the write path of the current profile instance
        /// </summary>
        /// <param name="path"></param>
        public static void Write(XmlDocument root, string path = "")
        {
            // Only the empty string selects Instance.WritePath. A null path is passed on to
            // XmlWriter.Create.
            if(path == "")
            {
                path = Instance.WritePath;
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDocument));
            // The XML declaration is left out, so the written file begins with the ActionMaps
            // element. This matters because validate requires FirstChild to be ActionMaps.
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };

            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                xmlSerializer.Serialize(writer, root);
            }
        }

        /// <summary>
        /// Get the device instances of the current profile
        /// </summary>
        /// <returns>A list of device instances used in the profile</returns>
        public List<DeviceInstance> GetDeviceInstances()
        {
            List<DeviceInstance> deviceInstances = new List<DeviceInstance>();

            foreach (DeviceInstance instance in instances)
            {
                deviceInstances.Add(instance);
            }

            //default
            if (!deviceInstances.Any(deviceInstance => deviceInstance.Type == "mouse"))
                deviceInstances.Add(DeviceInstance.CreateDefault(DeviceType.Mouse, 1));
            //default
            if (!deviceInstances.Any(deviceInstance => deviceInstance.Type == "keyboard"))
                deviceInstances.Add(DeviceInstance.CreateDefault(DeviceType.Keyboard, 1));

            return deviceInstances;
        }
        /// <summary>
        /// Get the action maps of the current profile
        /// </summary>
        /// <returns>A list of action maps from the profile</returns>
        public List<ActionMap> GetActionMaps()
        {
            List<ActionMap> actionMaps = new List<ActionMap>();

            foreach (ActionMap map in this.actionMaps)
            {
                actionMaps.Add(map);
            }

            return actionMaps;
        }
        /// <summary>
        /// Get the action prefix for matching a device to a command and star citizen input. it also adds in the device instance, which is multiple of the same device in star citizen
        /// </summary>
        /// <param name="hardwareId"></param>
        /// <returns>Prefix string - js1_</returns>
        public string GetActionPrefix( Guid hardwareId)
        {
            string prefix = "";

            // The first instance with a matching HardwareId decides the prefix. For example, a
            // joystick with Instance "2" gives "js2_". An unknown type leaves the prefix empty and
            // leads to the exception below.
            foreach(DeviceInstance instance in instances)
            {
                if (instance.HardwareId == hardwareId)
                {
                    switch (instance.Type)
                    {
                        case "joystick":
                            prefix = "js" + instance.Instance + "_"; break;
                        case "keyboard":
                            prefix = "kb" + instance.Instance + "_"; break;
                        case "mouse":
                            prefix = "mo" + instance.Instance + "_"; break;
                        default: break;
                    }
                    break;
                }
            }

            if (prefix == "")
                throw new System.Exception($"Unable to match the binding device with a device from the star citizen xml export. Binding action for {hardwareId}");

            return prefix;
        }

        /// <summary>
        /// Sets a keybind onto an action
        /// </summary>
        /// <param name="actionMap"></param>
        /// <param name="action"></param>
        /// <param name="rebind"></param>
        /// <param name="replaceRebindsBySameInterface">Will remove the rebind if there is a existing rebind with the same device</param>
        public void SetRebind(string actionMap, string action, Rebind rebind, bool replaceRebindsBySameInterface = true)
        {
            Rebind rebindReplacement = null; // replaced the current rebind
            
            foreach (ActionMap am in actionMaps)
            {
                if (am.Name != actionMap)
                    continue;

                foreach(Action ac in am.Actions)
                {
                    if (ac.Name != action)
                        continue;

                    foreach (var re in ac.Rebinds)
                    {
                        // When replaceRebindsBySameInterface is true, any rebind with the same
                        // prefix is replaced, even one for a different input.
                        bool replaced = replaceRebindsBySameInterface && re.Prefix == rebind.Prefix; // replacing any other keybing that is under the same interface. This means that if a user has multiple devices - like multiple joysticks - then the keybinds between these joystick will be overwritten. This should only be done for absolute constrained keybinds, like axes controls like the Rotation
                        bool replaceIfKeybindExist = (re.Input == rebind.Input && re.Instance == rebind.Instance); // overwriting the same exact binding 

                        // At most one existing rebind is removed. Breaking right after Remove also
                        // avoids changing the list while the foreach is still running over it.
                        if (replaced || replaceIfKeybindExist)
                        {
                            ac.Rebinds.Remove(re);
                            rebindReplacement = re;
                            break;
                        }
                    }

                    // The new rebind is added even when nothing was replaced. When the map or
                    // action is not found, nothing happens and no event is raised.
                    ac.Rebinds.Add(rebind);
                    IsChanged = true;
                    
                    if (rebindReplacement != null)
                        ProfileRebindComplete?.Invoke(this, new ProfileRebindEventArgs(am.Name, ac.Name, rebind, rebindReplacement));
                    else
                        ProfileRebindComplete?.Invoke(this, new ProfileRebindEventArgs(am.Name, ac.Name, rebind, false));

                    break;
                }

                // Only the first map with a matching name is searched. A duplicate map name later
                // in the list is never reached.
                break;
            }
        }
        /// <summary>
        /// Removes the keybind from the action that matches the input and instance of the given rebind.
        /// </summary>
        /// <param name="actionMap"></param>
        /// <param name="action"></param>
        /// <param name="rebind"></param>
        public void RemoveRebind(string actionMap, string action, Rebind rebind)
        {
            foreach (ActionMap am in actionMaps)
            {
                if (am.Name != actionMap)
                    continue;

                foreach (Action ac in am.Actions)
                {
                    if (ac.Name != action)
                        continue;

                    foreach (var re in ac.Rebinds)
                    {
                        if (re.Input == rebind.Input && re.Instance == rebind.Instance)
                        {
                            ac.Rebinds.Remove(re);
                            break;
                        }
                    }

                    // The profile is marked changed and the event fires even when no rebind
                    // matched.
                    IsChanged = true;
                    this.ProfileRebindComplete?.Invoke(this, new ProfileRebindEventArgs(am.Name, ac.Name, rebind, true));

                    break;
                }

                break;
            }
        }
        /// <summary>
        /// Get the default substitute for a rebind in StarCitizen
        /// </summary>
        /// <param name="actionMap"></param>
        /// <param name="action"></param>
        /// <param name="rebind"></param>
        /// <returns></returns>
        public static Rebind GetDefaultSubstitute(string actionMap, string action, Rebind rebind)
        {
            if (_defaultProfile == null)
                return null;

            foreach (ActionMap mapLst in _defaultProfile.actionMaps)
            {
                if (mapLst.Name == actionMap)
                {
                    foreach (Action acLst in mapLst.Actions)
                    {
                        if (acLst.Name == action)
                        {
                            foreach (Rebind reLst in acLst.Rebinds)
                            {
                                // This returns the first default rebind on the same device prefix,
                                // or null when the action, map or prefix is absent.
                                if (reLst.Prefix.Equals(rebind.Prefix))
                                    return reLst;
                            }
                        }
                    }
                }
            }

            return null;
        }


        public bool AddActionMapIfMissing(ActionMap actionMap)
        {
            bool actionMapFound = false;

            foreach (ActionMap am in this.actionMaps)
            {
                if (am.Name == actionMap.Name)
                {
                    actionMapFound= true;
                }
            }

            if (!actionMapFound)
            {
                // The map is cloned so that flagging its rebinds as default does not alter the
                // source profile's rebinds.
                ActionMap newActionMap = (ActionMap)actionMap.Clone();
                
                foreach (var ac in newActionMap.Actions)
                {
                    foreach (var re in ac.Rebinds)
                    {
                        re.IsDefaultKeybind = true;
                    }
                }

                this.actionMaps.Add(newActionMap);
                return true;
            }
            return false;
        }
        public bool AddActionIfMissing(string actionMap, Action action)
        {
            bool actionFound = false;

            foreach (ActionMap am in this.actionMaps)
            {
                if (am.Name == actionMap)
                {
                    foreach (var ac in am.Actions)
                    {
                        if (action.Name == ac.Name)
                        {
                            actionFound = true;
                        }
                    }

                    if (!actionFound)
                    {
                        Action newAction = (Action)action.Clone();

                        foreach (var re in newAction.Rebinds)
                        {
                            re.IsDefaultKeybind = true;
                        }

                        am.Actions.Add(newAction);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <returns>Returns true if a rebind was added</returns>
        public bool AddRebindIfMissing(string actionMap, string action, Rebind rebind)
        {
            // The filter is the device prefix including the underscore, for example
            // "js1_throttle_up" gives "js1_". When the input has no underscore, IndexOf returns -1
            // and the filter becomes the empty string.
            string filter = rebind.Input.Substring(0, rebind.Input.IndexOf("_") + 1);  //js1_
            bool rebindFound = false;
            bool mapFound = false;
            bool actionFound = false;

            foreach (ActionMap am in this.actionMaps)
            {
                if (am.Name == actionMap)
                {
                    mapFound = true;

                    foreach (var ac in am.Actions)
                    {
                        if (ac.Name == action)
                        {
                            actionFound = true;

                            bool inputFound = false;

                            foreach (var re in ac.Rebinds)
                            {
                                // Any existing rebind on the same device prefix blocks the add,
                                // whatever its input. Such a match still returns true, so true
                                // does not always mean a rebind was added.
                                if (re.Input.Substring(0, re.Input.IndexOf('_') + 1).Equals(filter))  // js1_throttle_up   - "js1_"
                                {
                                    inputFound = true;
                                    rebindFound = true;
                                    break;
                                }
                            }


                            if (!inputFound)
                            {
                                ac.Rebinds.Add(rebind);
                                rebindFound = true;
                            }
                        }
                    }
                    if (actionFound)
                        break;
                }
                if (mapFound)
                    break;
            }
            // The method returns false only when the map or action is not found.
            return rebindFound;
        }
        public bool ValidateRebindAction(string actionMap, string action)
        {
            bool actionMapFound = false;
            bool actionFound = false;
           
            foreach (ActionMap am in this.actionMaps)
            {
                if (am.Name == actionMap)
                {
                    actionMapFound = true;

                    foreach (var ac in am.Actions)
                    {
                        if (ac.Name == action)
                        {
                            actionFound = true;
                        }

                        if (actionFound)
                            break;
                    }
                }
                if (actionFound)
                    break;
            }

            // When the map name matches but the action does not, the second message is used.
            if (!actionMapFound)
                throw new System.Exception($"Unable to bind action under the action map '{actionMap}'. The action map does not exist.");

            if (!actionFound)
                throw new System.Exception($"Unable to bind action '{action}'. The action does not exist under the action map {actionMap}.");

            return true;
        }
        public void addMissingAction(string actionMap, string action)
        {
            if (string.IsNullOrEmpty(actionMap))
                return;

            if (string.IsNullOrEmpty(action))
                return;

            ActionMap? act = null;
            bool actionFound = false;

            foreach (ActionMap am in this.actionMaps)
            {
                if (am.Name == actionMap)
                {
                    act = am;

                    foreach (var ac in am.Actions)
                    {
                        if (ac.Name == action)
                        {
                            actionFound = true;
                        }
                    }
                }
            }

            if (act == null)
            {
                act = new ActionMap();
                act.Name = actionMap;
                actionMaps.Add(act);
            }
            
            if (!actionFound)
            {    
                var ac = new Action();
                ac.Name = action;
                // The new action gets one Rebind built by the default constructor. SaveProfileXml
                // writes it unless it is flagged as default.
                ac.Rebinds.Add(new Rebind());

                act.Actions.Add(ac);
            }
        }


        /// <summary>
        /// Extract profile name of the xml file - <ActionMaps profileName="{profile name}">
        /// </summary>
        private void extractProfileName()
        {
            XmlNode? node = root.SelectSingleNode("/ActionMaps");

            if (node == null)
                return;

            var attributes = node.Attributes;

            if (attributes == null)
                return;
            
            foreach (XmlAttribute attribute in attributes)
            {
                switch (attribute.Name)
                {
                    case "profileName": 
                        // During extract this object is not yet the Instance, so the setter raises
                        // no event and does not mark the profile changed.
                        ProfileName = attribute.Value; break;
                    case "version":
                        Version = attribute.Value; break;
                    case "quarebexId":
                        // A value that is not a number leaves _quarebexId at 0, because TryParse writes
                        // 0 when it fails.
                        int.TryParse(attribute.Value, out _quarebexId); break;
                }
            }
        }
        /// <summary>
        /// Extract the description from the xml file - <ActionMaps><CustomisationUIHeader description="Description">
        /// </summary>
        private void extractDescription()
        {
            XmlNode? node = root.SelectSingleNode("/ActionMaps/CustomisationUIHeader");

            if (node == null)
                return;

            var attributes = node.Attributes;

            if (attributes == null)
                return;



            foreach (XmlAttribute attribute in attributes)
            {
                if (attribute.Name == "description")
                {
                    Description = attribute.Value;
                }
            }
        }

        /// <summary>
        /// Extract deviceoptions from the xml file - <ActionMaps><deviceoptions ...
        /// </summary>
        private void extractDeviceOptions()
        {
            XmlNodeList deviceOptionsNodes; 

            if ((deviceOptionsNodes = root.SelectNodes("/ActionMaps/deviceoptions")) == null)
                return;


            foreach (XmlNode node in deviceOptionsNodes)
            {
                DeviceOptions instance = DeviceOptions.FromNode(node);

                deviceoptions.Add(instance);
            }
        }
        /// <summary>
        /// Extract device instances from the xml file - <ActionMaps><options ...
        /// </summary>
        private void extractInstances()
        {
            XmlNodeList instanceNodes;
            
            #region Extract Options

            if ((instanceNodes = root.SelectNodes("/ActionMaps/options")) == null)
                return;


            foreach (XmlNode node in instanceNodes)
            {
                DeviceInstance instance = DeviceInstance.FromNode(node);

                instances.Add(instance);
            }
            #endregion

        }
        /// <summary>
        /// Extract actionmap bindings from the StarCitizen xml - <ActionMaps><actionmap...
        /// </summary>
        private void extractActionMaps()
        {
            XmlNodeList actionMapNodes;
            
            if(( actionMapNodes = root.SelectNodes("/ActionMaps/actionmap")) == null)
                return;


            foreach (XmlNode node in actionMapNodes)
            {
                ActionMap? actionMap;

                if ((actionMap = ActionMap.FromNode(node)) != null)
                {
                    actionMaps.Add(actionMap);
                }
                else
                {
                    Platform.Debug("Failed extracting <ActionMap>: " + node.OuterXml, LogType.Data, LogLevel.High);
                }
            }
        }

        private void verifyInstances()
        {

        }

        private void updateConfigurationHardwareId()
        {

        }

        private void extract()
        {
            // Extraction appends to the lists, so it must run only once per Profile. A second run
            // would duplicate instances and action maps.
            extractProfileName();
            extractDescription();
            extractDeviceOptions();
            extractInstances();
            extractActionMaps();
            detectEligibleDevices();
        }

        private void recognizeDeviceInstances()
        {
            foreach (DeviceInstance instance in instances)
            {
                string hardwareId = instance.HardwareId.ToString();
                // This takes the first eight characters of the Guid string as product then vendor.
                // It assumes the HardwareId packs them in that order.
                string productId = hardwareId.Substring(0, 4);
                string vendorId = hardwareId.Substring(4, 4);
                int instanceNumber = 0;

                foreach (IDevice device in DeviceDetector.GetDetectedDevices())
                {
                    if (device.ProductId == productId && device.VendorId == vendorId && int.TryParse(instance.Instance, out instanceNumber))
                    {
                        // Dictionary.Add throws when the same device matches a second instance.
                        deviceToInstanceMap.Add(device, instance);
                        DeviceDetector.UpdateDeviceInstance(device, instanceNumber, false);
                    }
                }
            }
        }

        public DeviceInstance? GetDeviceInstanceFromDevice(IDevice device)
        {
            if (device == null)
                return null;

           
            
            if (deviceToInstanceMap.ContainsKey(device))
            {
                return deviceToInstanceMap[device];
            }

            int instance = 0;

            // The instance number counts devices of the same type, in detection order, up to and
            // including the first device whose name matches. For example, the third joystick
            // detected gets "3".
            foreach (IDevice dev in DeviceDetector.GetDetectedDevices())
            {
                if (dev.Type == device.Type)
                    instance++;
                 

                // The name match ignores type, so a device of another type with the same name ends
                // the search early.
                if (dev.Name == device.Name)
                {
                    var di = DeviceInstance.FromDevice(dev);
                    di.Instance = instance.ToString();

                    return di;
                }
            }

            return null;
        }

        private void detectEligibleDevices()
        {
            IDevice[] devices = DeviceDetector.GetDetectedDevices();

            foreach (DeviceInstance instance in instances)
            {
                foreach (IDevice device in devices)
                {
                    DeviceInstance deviceInstance = DeviceInstance.FromDevice(device);

                    // One profile instance can be added more than once when several detected
                    // devices equal it.
                    if (deviceInstance != null && deviceInstance.Equals(instance))
                    {
                        instance.Detected = true;
                        eligibleDevices.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Get the profile's devices that have been detected
        /// </summary>
        /// <returns></returns>
        public List<DeviceInstance> GetEligibleDevices()
        {
            List<DeviceInstance> instances = new List<DeviceInstance>();

            foreach (DeviceInstance d in eligibleDevices)
                instances.Add(d);

            return instances;
        }

        /// <summary>
        /// Sets a QUAREBEX Id that is unique for each profile - nessesary when sharing profiles.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        public static void SetQUAREBEXIdAttribute(XmlDocument doc, int id)
        {
            // The method does nothing when the ActionMaps node is missing. An existing quarebexId
            // attribute is overwritten, and a missing one is appended.
            if (doc.SelectSingleNode("/ActionMaps")?.Attributes == null)
                return;

            foreach (XmlAttribute atr in doc.SelectSingleNode("/ActionMaps").Attributes)
            {

                if (atr.Name == "quarebexId")
                {
                    atr.Value = id.ToString();
                    return;
                }
            }

            XmlAttribute node = doc.CreateAttribute("quarebexId");
            node.Value = id.ToString();

            doc.SelectSingleNode("/ActionMaps").Attributes.Append(node);
        }
        /// <summary>
        /// Sets a QUAREBEX Id that is unique for each profile - nessesary when sharing profiles.
        /// </summary>
        /// <param name="profile"></param>
        public static void SetQUAREBEXIdAttribute(Profile profile)
        {
            // This changes the profile's root document, not a copy from GetDoc.
            SetQUAREBEXIdAttribute(profile.root, profile._quarebexId);
        }

        public void SaveProfileXml(string profileName,  List<DeviceInstance>deviceInstances, Dictionary<string,List<Action>>groups)
        {
            // The XML is copied from the loaded Instance, not from this object's root. The header
            // must exist, because its Attributes are walked without a null check.
            XmlDocument doc = Profile.Instance.GetDoc();
            XmlNode header = doc.SelectSingleNode("/ActionMaps");


            #region  Edit the ProfileName

            //<ActionMaps profileName="{profilename}">
            foreach (XmlAttribute attribute in header.Attributes)
            {
                // When there is no profileName attribute, the name is not added.
                if (attribute.Name == "profileName")
                {
                    attribute.Value = profileName;
                }
            }

            SetQUAREBEXIdAttribute(doc, this._quarebexId);

            #endregion

            #region Edit the relevant device instances

            //<CustomisationUIHeader label="{profilename}"
            var customUiHeader = doc.SelectSingleNode("/ActionMaps/CustomisationUIHeader");

            if (customUiHeader != null && customUiHeader.Attributes != null)
            {
                foreach (XmlAttribute atr in customUiHeader.Attributes)
                {
                    if (atr.Name == "label")
                    {
                        atr.Value = profileName;
                    }
                }
            }

            // OrderByDescending compares Instance as a string, so "9" sorts before "127". Each
            // device is prepended and each options node is inserted right after the header, so the
            // final document order is the reverse of this sort.
            var JoyInstances = deviceInstances.OrderByDescending(disp => disp.Instance); //sort descending to ensure the instacnes are assigned in the right order - otherwise joy127  comes before joy9

            // Create new devices node for usage
            var devices = doc.SelectSingleNode("/ActionMaps/CustomisationUIHeader/devices");

            if (devices != null && devices.ChildNodes != null)
            {
                // The loop removes the first child until none remain. Iterating the live
                // ChildNodes list while removing from it would skip nodes.
                while (devices.ChildNodes.Count > 0)
                {
                    if (devices.ChildNodes != null && devices.ChildNodes[0] != null)
                    {
                        devices.RemoveChild(devices.ChildNodes[0]);
                    }
                }
            }


            //Remove old options
            var optionNodes = doc.SelectNodes("/ActionMaps/options");

            if (optionNodes != null)
            {
                // The SelectNodes result is a snapshot, so removing its nodes inside this loop
                // does not disturb the iteration. Each node must be a direct child of the header
                // for RemoveChild to succeed.
                foreach (XmlNode node in optionNodes)
                {
                    header.RemoveChild(node);
                }
            }

            foreach (DeviceInstance dev in JoyInstances)
            {
                if (devices!=null)
                {
                    XmlElement newDevice = doc.CreateElement(dev.Type);
                    newDevice.SetAttribute("instance", dev.Instance);

                    // Prepending reverses the descending sort, so the devices list ends up in
                    // ascending order of the Instance string.
                    devices.PrependChild(newDevice);
                }

                var options = new Options();
                options.instance = dev.Instance;
                options.type = dev.Type;
                options.Product = dev.Product + "  {" + dev.HardwareId.ToString().ToUpper() + "}";

                // Each options node goes directly after CustomisationUIHeader. A later insert
                // lands ahead of an earlier one, so the written order is the reverse of the loop
                // order. When the header node is missing, InsertAfter receives null as its
                // reference node.
                header.InsertAfter(options.ToXml(doc), customUiHeader);
            }

            #endregion

            #region Edit the actionmaps
            var actionmaps = doc.SelectNodes("/ActionMaps/actionmap");

            if (actionmaps != null)
            {
                foreach (XmlNode node in actionmaps)
                {
                    header.RemoveChild(node);
                }
            }

            
            foreach (KeyValuePair<string, List<Action>> kvp in groups)
            {
                var mapNode = header != null ? header.OwnerDocument?.CreateElement("actionmap") : null;
                var aNameNode = mapNode != null ? mapNode.OwnerDocument.CreateAttribute("name") : null;
                
                if (mapNode != null && aNameNode != null)
                {
                    aNameNode.InnerText = kvp.Key;
                    mapNode.Attributes.Append(aNameNode);

                    foreach (Action action in kvp.Value)
                    {
                        XmlElement b = doc.CreateElement("action");

                        XmlAttribute nameAttribute = doc.CreateAttribute("name");
                        nameAttribute.InnerText = action.Name;

                        b.Attributes.Append(nameAttribute);

                        foreach (Rebind rebind in action.Rebinds)
                        {
                            XmlElement bindNode = doc.CreateElement("rebind");


                            XmlAttribute inputAttribute = doc.CreateAttribute("input");
                            inputAttribute.InnerText = rebind.Input;

                            if (!string.IsNullOrWhiteSpace(rebind.ActivationMode))
                            {
                                XmlAttribute actAttribute = doc.CreateAttribute("activationMode");
                                // Any activation mode that is not blank is written as it is.
                                actAttribute.InnerText = rebind.ActivationMode;
                                bindNode.Attributes.Append(actAttribute);
                            }

                            bindNode.Attributes.Append(inputAttribute);


                            b.AppendChild(bindNode);
                        }

                        // An action with no rebinds is left out of the written actionmap.
                        if (b.ChildNodes.Count > 0)
                        {
                            mapNode.AppendChild(b);
                        }
                    }



                    if (header != null)
                    {
                        header.AppendChild(mapNode);
                    }
                }
            }

            #endregion

            // This also goes to Instance.WritePath. The ProfileSaved event below still reports
            // this profile's WritePath.
            Profile.Write(doc);

            if (ProfileSaved != null)
                ProfileSaved(this, new ProfileEventArgs(true, Operation.Saved, WritePath));

        }

        public void SaveProfileXml()
        {
            // This writes from the Instance document but uses the actionMaps of this object. The
            // two are the same data only when this profile is the Instance.
            XmlDocument doc = Profile.Instance.GetDoc();
            XmlNode header = doc.SelectSingleNode("/ActionMaps");



            var actionmaps = doc.SelectNodes("/ActionMaps/actionmap");

            if (actionmaps != null && header != null)
            {
                foreach (XmlNode node in actionmaps)
                {
                    header.RemoveChild(node);
                }
            }

            foreach (ActionMap map in actionMaps)
            {

                var mapNode = doc.CreateElement("actionmap");

                var mapNameAttribute = mapNode != null ? mapNode.OwnerDocument.CreateAttribute("name") : null;

                if (mapNameAttribute != null)
                {
                    mapNameAttribute.InnerText = map.Name;
                    if (mapNode != null)
                        mapNode.Attributes.Append(mapNameAttribute);
                }


                foreach (Action action in map.Actions)
                {

                    XmlElement actionNode = doc.CreateElement("action");

                    XmlAttribute actionNameAttribute = doc.CreateAttribute("name");
                    actionNameAttribute.InnerText = action.Name;

                    actionNode.Attributes.Append(actionNameAttribute);

                    foreach (Rebind rebind in action.Rebinds)
                    {
                        // Rebinds taken from the default profile are skipped, so the saved file
                        // holds only the user's own bindings. Defaults are merged back in by
                        // addDefaultKeybinds on the next Read.
                        if (rebind.IsDefaultKeybind)
                        {
                            continue;
                        }

                        XmlElement bindNode = doc.CreateElement("rebind");
                        XmlAttribute inputAttribute = doc.CreateAttribute("input");
                        inputAttribute.InnerText = rebind.Input;

                        bindNode.Attributes.Append(inputAttribute);

                        actionNode.AppendChild(bindNode);

                    }

                    if (mapNode != null)
                    {
                        mapNode.AppendChild(actionNode);
                    }
                }



                if (header != null)
                {
                    header.AppendChild(mapNode);

                }

            }

            // Write is called without a path, so the file goes to Instance.WritePath, not to this
            // profile's WritePath.
            Profile.Write(doc);
        }


        public object Clone()
        {
            // ProfileName adds " copy" to the name. The new object's ProfileChanged has no
            // subscribers, so this raises no event and does not set IsChanged.
            Profile newProfile = new Profile()
            {
                ProfileName = this.ProfileName + " copy",
                root = new XmlDocument(),

                instances = this.instances,
                deviceoptions = this.deviceoptions,
                eligibleDevices = this.eligibleDevices,

            };

            // Only the XML text is copied. WritePath, Description, Version, QUAREBEXId and the change
            // flags keep their defaults in the clone.
            newProfile.root.InnerXml = this.root.InnerXml;


            // Action maps are deep-cloned, so rebind edits on a clone do not reach the default
            // profile.
            foreach (ICloneable actionMap in actionMaps)
            {
                newProfile.actionMaps.Add((ActionMap)actionMap.Clone());
            }

            return newProfile;
        }

    }
}
