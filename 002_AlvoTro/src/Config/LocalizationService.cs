/*
 * Localization data read from an XML document rooted at "Labels". It holds bindable groups, each
 * with actions, plus key labels per device. Lookup methods scan these lists in order, return the
 * first entry with a usable text, and fall back to the name they were given. Load deserializes a
 * stream and returns null on malformed input, which Config uses to keep its previous service.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AlvoTro.Config
{
    [XmlRoot("Labels")]
    public class LocalizationService
    {
        /// <summary>
        /// Serialized as a "BindableGroups" element containing "Group" items.
        /// </summary>
        [XmlArray("BindableGroups"), XmlArrayItem("Group")]
        public List<BindableGroup> BindableGroups { get; set; } = [];

        public List<KeyLabel> Keys { get; set; } = [];

        /// <summary>
        /// Returns the title of the first group with this name whose Title is non-empty; otherwise
        /// the name itself.
        /// </summary>
        public string ActionMapTitle(string name)
        {
            foreach (BindableGroup bg in this.BindableGroups)
            {
                if (bg.Name == name)
                {
                    if (!string.IsNullOrEmpty(bg.Title))
                    {
                        return bg.Title;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Uses the same match as ActionMapTitle, requiring a non-empty Title, but returns that
        /// group's Category; otherwise the name.
        /// </summary>
        public string ActionMapCategory(string name)
        {
            foreach (BindableGroup bg in this.BindableGroups)
            {
                if (bg.Name == name)
                {
                    if (!string.IsNullOrEmpty(bg.Title))
                    {
                        return bg.Category;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Searches every group, so when several groups hold an action of this name, the first one
        /// with a non-empty title wins.
        /// </summary>
        public string ActionTitle(string name)
        {
            foreach (BindableGroup bg in this.BindableGroups)
            {
                foreach (BindableAction action in bg.Actions)
                {
                    if (action.Name == name)
                    {
                        if (!string.IsNullOrEmpty(action.Title))
                        {
                            return action.Title;
                        }
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Only the input is lowercased; Key is compared as stored, so keys in the labels file must
        /// be lowercase to match. The preferred text is the short label, then the full label, then
        /// the key. For example, a label with short "" and label "F1" gives "F1". With no match,
        /// the lowercased input is returned.
        /// </summary>
        public string KeyBindingToName(string device, string input)
        {
            input = input.ToLower();
            foreach (KeyLabel keyLabel in this.Keys)
            {
                if (keyLabel.Device == device && keyLabel.Key == input)
                {
                    if (!string.IsNullOrEmpty(keyLabel.LabelShort))
                    {
                        return keyLabel.LabelShort;
                    }
                    else if (!string.IsNullOrEmpty(keyLabel.Label))
                    {
                        return keyLabel.Label;
                    }
                    else
                    {
                        return keyLabel.Key;
                    }
                }
            }

            return input;
        }

        /// <summary>
        /// Returns the stored group itself, not a clone, or null if no group has this name.
        /// </summary>
        public BindableGroup GetBindableGroupFromName(string name)
        {
            foreach (var bg in BindableGroups)
            {
                if (bg.Name == name)
                    return bg;
            }

            return null;
        }

        /// <summary>
        /// A null groupName searches all groups in order; otherwise only groups with that exact
        /// name. Null is returned when nothing matches.
        /// </summary>
        public BindableAction GetBindableActionFromName(string name, string groupName=null)
        {
            foreach (var bg in BindableGroups)
            {
                if (groupName is null || bg.Name == groupName)
                {
                    foreach (var action in bg.Actions)
                    {
                        if (action.Name == name)
                            return action;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each group is copied with Clone, so changes to the result do not reach this service.
        /// </summary>
        public List<BindableGroup> GetBindableGroups()
        {
            List<BindableGroup> result = new List<BindableGroup>();
            foreach (BindableGroup bg in BindableGroups)
            {
                result.Add((BindableGroup)bg.Clone());
            }

            return result;
        }

        /// <summary>
        /// CloseInput makes disposing the reader close the caller's stream, whether parsing
        /// succeeds or fails.
        /// </summary>
        public static LocalizationService Load(Stream input)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LocalizationService));
            XmlReaderSettings xrs = new XmlReaderSettings() { CloseInput = true };
            using XmlReader reader = XmlReader.Create(input, xrs);

            try
            {
                // Only InvalidOperationException, XmlSerializer's error for malformed or
                // unexpected XML, is caught; the method then returns null.
                return (LocalizationService)xs.Deserialize(reader);
            }
            catch (InvalidOperationException e)
            {
                NotifyUser.Error("Unable to load localization service configuration", e);
            }
            return null;
        }

        /// <summary>
        /// The FileStream is closed by Load through its reader; a missing file throws before Load
        /// runs.
        /// </summary>
        public static LocalizationService LoadFile(string path)
        {
            return Load(new FileStream(path, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Exact, case-sensitive match against a fixed list of language keys.
        /// </summary>
        public static bool IsValidLanguage(string language)
        {
            List<string> List = [
                "spanish_(spain)",
                "chinese_(simplified)",
                "chinese_(traditional)",
                "english",
                "french_(france)",
                "german_(germany)",
                "italian_(italy)",
                "japanese_(japan)",
                "korean_(south_korea)",
                "polish_(poland)",
                "portuguese_(brazil)",
                "spanish_(latin_america)"
            ];

            return List.Contains(language);
        }

        public class KeyLabel
        {
            [XmlAttribute("device")]
            public string Device { get; set; } = string.Empty;

            [XmlAttribute("key")]
            public string Key { get; set; } = string.Empty;

            [XmlAttribute("label")]
            public string Label { get; set; } = string.Empty;

            [XmlAttribute("short")]
            public string LabelShort { get; set; } = string.Empty;

            [XmlAttribute("ambiguous")]
            public bool Ambiguous { get; set; } = false;

            /// <summary>
            /// XmlSerializer's "Specified" convention: the ambiguous attribute is written only when
            /// Ambiguous is true.
            /// </summary>
            [XmlIgnore]
            public bool AmbiguousSpecified => Ambiguous;
        }
    }
}
