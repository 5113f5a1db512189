using System;
using System.Linq;
using System.IO;
using AlvoTro.Platform;

namespace GarviNex
{
    public class LauncherConfigReader
    {
        public const string CONF_FILE = "launcher.conf";

        protected const string KEY_MUTEVERSION = "MUTEUPDATE";

        private IPlatform _platform;
        public LauncherConfigReader(IPlatform platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Reads launcher.conf as key=value lines and returns the MUTEUPDATE value, or null when
        /// the file is missing or unreadable or the key is absent. Only the text between the first
        /// and second '=' is returned.
        /// </summary>
        public string GetMutedUpdate()
        {
            string filePath = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviNex", CONF_FILE);
            try
            {
                foreach (var line in File.ReadAllText(filePath).Split(['\n']))
                {
                    var kvp = line.Split(['=']);

                    // A line that ends in '\r' (as RemoveMutedVersion writes them) has it trimmed off
                    // the value, since only '\n' is split on.
                    if (kvp.Length > 1 && kvp[0] == KEY_MUTEVERSION)
                    {
                        return kvp[1].TrimEnd('\r');
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Rewrites the file, keeping MUTEUPDATE with an empty value and writing every line with
        /// \r\n endings. Other lines, blank ones and values holding '=' included, stay as they are.
        /// </summary>
        public void RemoveMutedVersion()
        {
            string filePath = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviNex", CONF_FILE);
            if (!File.Exists(filePath))
            {
                return;
            }

            var lines = File.ReadAllLines(filePath);
            string newData = "";
            foreach (var line in lines)
            {
                var keyvalue = line.Split("=", 2);
                if (keyvalue[0] == KEY_MUTEVERSION)
                {
                    keyvalue = [KEY_MUTEVERSION, ""];
                }

                newData += string.Join("=", keyvalue) + "\r\n";
            }
            File.WriteAllText(filePath, newData);
        }
    }
}
