/*
 * User-facing settings stored inside Config. The version, folder and auto-save setters raise
 * ConfigSettingUpdated after accepting a value. Invalid version or folder values are ignored
 * without raising the event. XmlSerializer fills these properties through the same setters when
 * the config is read.
 */
using System.Text.RegularExpressions;

namespace AlvoTro.Config
{

    public class ConfigSettingUpdatedEventArgs : EventArgs
    {
        public string Setting;
        public object Value;

        public ConfigSettingUpdatedEventArgs(string setting, object value)
        {
            Setting = setting;
            Value = value;
        }
    }

    public class ConfigSetting
    {
        private string starCitizenVersion = "4.5.0";
        private string starCitizenFolder = "";
        private bool autoSave = false;

        public string Language { get; set; } = "english";
        public string AutoLoadProfile { get; set; } = "";
        public string Username { get; set; } = "";
        /// <summary>
        /// A new GUID per instance; when a saved config contains one, deserialization replaces it.
        /// </summary>
        public Guid ClientId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Address of the online profile repository.
        /// </summary>
        public string RepositoryAddress { get; set; } = "https://api.controlprofiles.example/";

        public bool EnableExperimentalXsdValidation { get; set; }

        public string StarCitizenVersion {
            get
            {
                return starCitizenVersion;
            }
            set
            {
                // The pattern is not anchored, so a value is accepted if any part of it matches,
                // e.g. "4.5.0" or "4.0.0-eptu". Rejected values leave the old version and raise no
                // event.
                if (Regex.Match(value, @"\b\d+.\d+(.\d+)?(-[a-z]+)?\b").Success)
                {
                    starCitizenVersion = value;
                    ConfigSettingUpdated?.Invoke(this, new(nameof(StarCitizenVersion), value));
                }
            }
        }

        public string StarCitizenFolder
        {
            get
            {
                return starCitizenFolder;
            }
            set
            {
                // Accepted only if the folder exists when assigned, so a saved folder that no
                // longer exists stays empty after loading.
                if (Directory.Exists(value))
                {
                    starCitizenFolder = value;
                    ConfigSettingUpdated?.Invoke(this, new(nameof(StarCitizenFolder), value));
                }
            }
        }
        public bool AutoSaveProfile
        {
            get
            {
                return autoSave;
            }
            set
            {
                autoSave = value;
                // Raised on every assignment, even when the value is unchanged.
                ConfigSettingUpdated?.Invoke(this, new(nameof(AutoSaveProfile), value));
            }
        }

        public event ConfigSettingUpdatedEventHandler ConfigSettingUpdated;
    }
}
