/*
 * Holds the application's persisted settings and the services built around them. Settings is
 * written to and read from an XML file through XmlSerializer, while the localization service,
 * device list and device image are runtime-only and marked XmlIgnore. The file location is the
 * per-user default unless SetPath set an override, and WriteConfigXml and UserFolder follow that
 * choice. Load and LoadFile return a new instance rather than filling this one, so private state
 * such as the override path is empty on the result. Binding and title lookups go to the current
 * LocalizationService, which LoadLanguageFromStream may replace.
 */
using System.Xml;
using System.Xml.Serialization;
using AlvoTro.Device;
using AlvoTro.Models;
using AlvoTro.SCXML;
using AlvoTro.Utility;

namespace AlvoTro.Config
{
    [XmlRoot("Config")]
    public class Config
    {
        public static string[] ActionStates { get; private set; } = [
            "FPS", "Pilot", "Seat", "Turret", "Copilot", "Driver", "EVA", "Incapacitated", "MFD", "Camera"
        ];
        /// <summary>
        /// Default version list for FindNextVersion; order here does not matter because that method
        /// sorts.
        /// </summary>
        public static string[] SCVersions { get; private set; } = [
            "3.23.1", "3.24", "3.24.2", "4.0.0-eptu", "4.0.0", "4.2.1", "4.3.0", "4.4.0", "4.5.0"
        ];
        private const string FILENAME = "config.xml";
        /// <summary>
        /// Per-user file under LocalApplicationData, e.g. ...\GarviNex\config.xml on Windows. It
        /// is used whenever no override path is set.
        /// </summary>
        private static string defaultPath = Path.Join(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GarviNex",
            "config.xml");
        /// <summary>
        /// Empty means use defaultPath; set only through SetPath, and being private it is not
        /// written to or read from the XML file.
        /// </summary>
        private string overridePath = "";
        public ConfigSetting Settings { get; set; }

        /// <summary>
        /// Replaced wholesale by LoadLanguageFromStream, so callers that cached the public getter's
        /// result keep the old instance.
        /// </summary>
        [XmlIgnore]
        private LocalizationService localizationService { get; set; } = new LocalizationService();

        [XmlIgnore]
        public LocalizationService LocalizationService { get { return localizationService; } }

        [XmlIgnore]
        public List<IDevice> Devices { get; private set; } = new List<IDevice>();

        [XmlIgnore]
        public DeviceImage DeviceImage { get; private set; }

        [XmlIgnore]
        public bool Loaded { get; private set; }

        /// <summary>
        /// Directory of the effective config path, the override if one is set and otherwise the
        /// per-user default folder.
        /// </summary>
        public string UserFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(overridePath))
                    return Path.GetDirectoryName(overridePath);

                return Path.GetDirectoryName(defaultPath);
            }
        }

        /// <summary>
        /// Effective file location used by the parameterless WriteConfigXml and the profile-save
        /// handler.
        /// </summary>
        private string path
        {
            get
            {
                if (!string.IsNullOrEmpty(overridePath))
                    return overridePath;
                    
                return defaultPath;
            }
        }

        public Config()
        {
            Settings = new ConfigSetting();
        }

        /// <summary>
        /// Subscribes to the static Profile.ProfileSaved event; each call adds another handler, and
        /// the event then keeps this instance alive. A successful save with a file name records it
        /// as AutoLoadProfile and rewrites the config silently.
        /// </summary>
        public void SaveWithProfile()
        {
            Profile.ProfileSaved += new SCXML.ProfileEventHandler((o, a) =>
            {
                if (!string.IsNullOrEmpty(a.Filename) && a.Success)
                {
                    Settings.AutoLoadProfile = a.Filename;
                    WriteConfigXml(path, true);
                }
            });
        }

        public string ActionMapTitle(string name)
        {
            return localizationService.ActionMapTitle(name);
        }

        public string ActionMapCategory(string name)
        {
            return localizationService.ActionMapCategory(name);
        }

        public string ActionTitle(string name)
        {
            return localizationService.ActionTitle(name);
        }

        /// <summary>
        /// Any binding containing "mouse" goes to the mouse formatter, e.g. "mouse2" gives "Mouse
        /// 2"; other bindings are looked up under the "keyboard" device.
        /// </summary>
        public string KeyboardBindingToName(string binding)
        {
            if (binding.IndexOf("mouse") != -1)
                return MouseBindingToName(binding);

            return localizationService.KeyBindingToName("keyboard", binding);
        }

        /// <summary>
        /// Non-empty input shorter than five characters makes Substring throw. Input that does not
        /// start with "mouse" followed by an integer, such as "mousewheel", is returned unchanged.
        /// </summary>
        public string MouseBindingToName(string binding)
        {
            if (string.IsNullOrEmpty(binding)) return "";

            string prefix = binding.Substring(0, 5);
            int index = 0;
            if (prefix != "mouse" || !int.TryParse(binding.Substring(5), out index))
                return binding;

            // Capitalises the prefix and appends the number: "mouse3" gives "M" + "ouse" + " 3",
            // i.e. "Mouse 3".
            return $"{char.ToUpper(prefix.Substring(0, 1)[0]) + prefix.Substring(1)} {index}";
        }

        /// <summary>
        /// Converts joystick input names to readable labels; inputs matching no case are returned
        /// as given.
        /// </summary>
        public string JoystickBindingToName(string binding)
        {
            string result = "";


            // Contains is checked before the exact matches, and Substring(6) drops the six-letter
            // "button" prefix, so "button12" gives "Button 12".
            if (binding.Contains("button"))
            {
                result = "Button " + binding.Substring(6);
            }
            
            else if (binding == "x")
            {
                result = "Axis X";
            }
            else if (binding == "y")
            {
                result = "Axis Y";
            }
            else if (binding == "z")
            {
                result = "Axis Z";
            }

            else if (binding == "rotx")
            {
                result = "X-Axis Rotation";
            }
            else if (binding == "roty")
            {
                result = "Y-Axis Rotation";
            }
            else if (binding == "rotz")
            {
                result = "Z-Axis Rotation";
            }

            else if (binding == "hat1_left")
            {
                result = "HAT 1 Left";
            }
            else if (binding == "hat1_right")
            {
                result = "HAT 1 Right";
            }
            else if (binding == "hat1_up")
            {
                result = "HAT 1 Up";
            }
            else if (binding == "hat1_down")
            {
                result = "HAT 1 Down";
            }

            else if (binding.Contains("slider"))
            {
                // "slider" is also six letters, so "slider1" gives "Slider 1".
                result = "Slider " + binding.Substring(6);
            }
            else
            {
                return binding;
            }

            return result;
        }

        /// <summary>
        /// Maps numbered buttons and axes to gamepad key names, then asks the localization service
        /// for the "control_pad" label. For example, "button5" becomes "shoulderl" before lookup.
        /// Inputs with no case pass through unchanged.
        /// </summary>
        public string GamepadBindingToName(string binding)
        {
            string key = binding;
            switch (binding)
            {
                case "button1":
                    key = "a"; break;
                case "button2":
                    key = "b"; break;
                case "button3":
                    key = "x"; break;
                case "button4":
                    key = "y"; break;
                case "button5":
                    key = "shoulderl"; break;
                case "button6":
                    key = "shoulderr"; break;
                case "button7":
                    key = "back"; break;
                case "button8":
                    key = "start"; break;
                case "button9":
                    key = "thumbl"; break;
                case "button10":
                    key = "thumbr"; break;

                // "rotx" and "x" both map to "thumbrx", and "roty" and "y" both map to "thumbry".
                case "rotx":
                    key = "thumbrx"; break;
                case "roty":
                    key = "thumbry"; break;
                case "x":
                    key = "thumbrx"; break;
                case "y":
                    key = "thumbry"; break;
            }

            string result = localizationService.KeyBindingToName("control_pad", key);

            return result;
        }

        public BindableGroup GetBindableGroupFromName(string name)
        {


            return localizationService.GetBindableGroupFromName(name);
        }

        /// <summary>
        /// A null group searches every group and returns the first action with that name.
        /// </summary>
        public BindableAction GetBindableActionFromName(string name, string group = null)
        {
            return localizationService.GetBindableActionFromName(name, group);
        }

        /// <summary>
        /// Trimmed so that surrounding whitespace from user input does not become part of the file
        /// path.
        /// </summary>
        public void SetPath(string new_path)
        {
            overridePath = new_path.Trim();
        }

        /// <summary>
        /// Reads a fresh Config and leaves this one untouched; an empty path means the default
        /// file, never the override. FileMode.Open throws if the file is missing.
        /// </summary>
        public Config LoadFile(string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = defaultPath;
            }

            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                return Load(fs);
            }
        }

        /// <summary>
        /// Returns null when XmlSerializer rejects the XML (after notifying the user), and a loaded
        /// instance otherwise. The caller owns the stream.
        /// </summary>
        public static Config Load(Stream stream)
        {
            Config result = null;

            XmlSerializer xs = new XmlSerializer(typeof(Config));
            XmlReader reader = XmlReader.Create(stream);
            try
            {
                result = xs.Deserialize(reader) as Config;
                // The as-cast yields null if the root is not a Config, in which case an empty
                // Config is used so the method still returns an instance.
                if (result == null)
                {
                    result = new Config();
                }

                result.Loaded = true;
            }
            catch (InvalidOperationException e)
            {
                NotifyUser.Error("Unable to load configuration", e);
            }

            return result;
        }

        /// <summary>
        /// Builds an in-memory Config with default settings and marks it Loaded without reading any
        /// file.
        /// </summary>
        public static Config LoadDefault()
        {
            Config result = new Config();

            Profile.ProfileLoaded += new SCXML.ProfileEventHandler((o, a) =>
            {

            });

            result.Loaded = true;
            return result;
        }

        /// <summary>
        /// If the stream cannot be parsed, Load returns null and the current localization service
        /// is kept. Load closes the stream in both cases.
        /// </summary>
        public void LoadLanguageFromStream(Stream stream)
        {
            LocalizationService ls = LocalizationService.Load(stream);
            if (ls != null)
            {
                localizationService = ls;
            }
        }

        public void WriteConfigXml(bool silent = false)
        {
            // Writes to the effective path, the override if one was set and otherwise the default.
            if (string.IsNullOrEmpty(path)) return;

            WriteConfigXml(path, silent);
        }

        /// <summary>
        /// Creates the parent folder if needed, then serializes this whole object, so Settings and
        /// any public writable properties not marked XmlIgnore are written. Any exception is
        /// caught. When silent is true, neither the success nor the error notice is shown.
        /// </summary>
        public void WriteConfigXml(string path, bool silent = false)
        {
            string directoryName = Path.GetDirectoryName(path);
            // Skips directory creation when there is no directory part, e.g. a bare "config.xml"
            // written to the working directory.
            if (!string.IsNullOrEmpty(directoryName) && directoryName != path && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;

            try
            {
                using (XmlWriter writer = XmlWriter.Create(path, writerSettings))
                {
                    XmlSerializer x = new XmlSerializer(typeof(Config));
                    x.Serialize(writer, this);
                    if (!silent)
                    {
                        NotifyUser.Success("Wrote configuration");
                    }
                }
            }
            catch (Exception e)
            {
                if (!silent)
                {
                    NotifyUser.Error("Unable to empty configuration file: " + e.Message, "");
                }
            }
        }

        /// <summary>
        /// Writes a DeviceImage template with hotspots "Button 1" to "Button n" at position (0, 0);
        /// buttons of zero or less gives no hotspots. The parent folder is not created and
        /// this.DeviceImage is not changed.
        /// </summary>
        public void CreateDefaultDeviceConfiguration(string path, string image, int buttons)
        {
            DeviceImage dc = new DeviceImage();
            dc.Image = image;

            for (int i = 1; i <= buttons; i++)
            {
                dc.Hotspots.Add(new ImageHotspot($"Button {i}", 0, 0));
            }

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;

            try
            {
                using (XmlWriter writer = XmlWriter.Create(path, writerSettings))
                {
                    XmlSerializer x = new XmlSerializer(typeof(DeviceImage));
                    x.Serialize(writer, dc);
                }
                // The "Show" action launches explorer.exe on the file's folder, so it works only
                // where Explorer exists.
                NotifyUser.Success("Wrote default device configuration", "Show", () =>
                {

                    try
                    {
                        string? folder = Path.GetDirectoryName(path);
                        System.Diagnostics.Process.Start("explorer.exe", folder);
                    }
                    catch (Exception e)
                    {
                        NotifyUser.Error("Unable to open folder: " + e, "");
                    }
                });
            }
            catch (Exception e)
            {
                NotifyUser.Error("Unable to create default device configuration: " + e.Message, "");
            }
        }

        public void Touch()
        {

        }
        

        /// <summary>
        /// On a missing file or a parse error, the user is notified and DeviceImage keeps its
        /// previous value.
        /// </summary>
        public void LoadDeviceImageFromFile(string filename)
        {
            if (!File.Exists(filename))
            {
                NotifyUser.Error("Cannot load device image. The requested configuration file does not exist", $"File {filename} does not exist");
                return;
            }

            try
            {
                DeviceImage = DeviceImage.FromFile(filename);
            }
            catch (Exception e)
            {
                NotifyUser.Error("Unable to load device image configuration", $"Error: {e.Message}");
            }
        }

        /// <summary>
        /// Attaches the handler only to devices already in Devices whose type matches;
        /// DeviceType.All matches every device. Devices added later are not subscribed.
        /// </summary>
        public void AddDeviceInputHandler(DeviceInputEvent handler, DeviceType deviceType = DeviceType.All)
        {
            foreach (IDevice device in Devices)
            {
                if (device.Type == deviceType || deviceType == DeviceType.All)
                {
                    device.InputReceived += handler;
                }
            }
        }

        /// <summary>
        /// Must be given the same handler instance and type filter used to add it, or some
        /// subscriptions remain.
        /// </summary>
        public void RemoveDeviceInputHandler(DeviceInputEvent handler, DeviceType deviceType = DeviceType.All)
        {
            foreach (IDevice device in Devices)
            {
                if (device.Type == deviceType || deviceType == DeviceType.All)
                {
                    device.InputReceived -= handler;
                }
            }
        }

        /// <summary>
        /// Returns clones, so callers can edit groups without changing the loaded labels.
        /// </summary>
        public List<BindableGroup> GetBindableGroups()
        {
            return localizationService.GetBindableGroups();
        }

        /// <summary>
        /// Returns the smallest version strictly greater than scVersion. A null list means a copy
        /// of SCVersions. Entries that VersionHelper cannot parse are dropped.
        /// </summary>
        public static string? FindNextVersion(string scVersion, string[] versions = null)
        {
            if (versions is null)
            {
                versions = SCVersions.ToArray();
            }

            List<Version> versionList = new List<Version>();
            foreach (string ver in versions)
            {
                Version? v = VersionHelper.ExtractVersion(ver);
                if (v != null)
                    versionList.Add(v);
            }
            // Sorted ascending so that the first version above the current one is the nearest.
            versionList = versionList.Order().ToList();

            Version? currVersion = VersionHelper.ExtractVersion(scVersion);

            foreach (Version v in versionList)
            {
                // If scVersion cannot be parsed, the lowest listed version is returned. If it is
                // at or above the highest entry, the loop finds nothing and the method returns
                // null.
                if (v != null && (currVersion == null || v > currVersion))
                {
                    // The result is the parsed Version's ToString, not the original list text.
                    return v.ToString();
                }
            }

            return null;
        }
    }
}
