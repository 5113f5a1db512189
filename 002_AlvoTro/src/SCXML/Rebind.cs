/*
 * Models one input binding read from an XML rebind element. Setting Input derives Type from its
 * first two letters and Instance from any digits before the first underscore, and Prefix and Value
 * split the text at that underscore. Only input and activationMode are serialized; the derived
 * properties are excluded from both XML and JSON.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Serialization;
#pragma warning disable CS8765

namespace AlvoTro.SCXML
{
    public class Rebind : ICloneable
    {
        private string input = " ";

        [XmlAttribute("input")]
        public string Input
        {
            get { return input; }
            set
            {
                // Text shorter than two letters can't hold a prefix, so it is stored as is with
                // Instance 0 and Type Unknown.
                if (string.IsNullOrEmpty(value) || value.Length < 2)
                {
                    input = value;
                    Instance = 0;
                    Type = InterfaceType.Unknown;
                    return;
                }

                input = value;
                switch (input[..2])
                {
                    case "kb": Type = InterfaceType.Keyboard; break;
                    case "js": Type = InterfaceType.Joystick; break;
                    case "mo": Type = InterfaceType.Mouse; break;
                    case "gp": Type = InterfaceType.Gamepad; break;
                    default:
                        throw new Exception("Unknown interface '" + Input[..2] + "'. Could not determine the interface from '" + Input);
                }

                // "js2_x" splits into "js2" and "x", giving Instance 2; in "kb_a" only "kb" comes
                // before the underscore, so Instance keeps its previous value, which is 0 on a new
                // Rebind.
                string[] parts = input.Split("_");
                if (parts[0].Length > 2 && int.TryParse(parts[0][2..], out int n))
                {
                    Instance = n;
                }
            }
        }

        [XmlAttribute("activationMode")]
        public string? ActivationMode { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string Prefix
        {
            get
            {
                // "js1_x" gives "js1"; text with no underscore gives "".
                int index = input.IndexOf('_');
                if (index >= input.Length || index == -1)
                {
                    return "";
                }

                return input[..index];
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public int Instance { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public InterfaceType Type { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string Value
        {
            get
            {
                // Everything after the first underscore: "js1_x" gives "x", and "js1" gives "".
                int index = Input.IndexOf('_');
                if (index != -1)
                {
                    return Input[(index + 1)..];
                }
                return "";
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool IsDefaultKeybind { get; set; }

        /// <summary>
        /// Goes through the Input setter, so Type and Instance are filled in and an unknown prefix
        /// throws here.
        /// </summary>
        public static Rebind Construct(string value)
        {
            return new Rebind()
            {
                Input = value
            };
        }

        public static Rebind? FromNode(XmlNode node)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }

            // The element name is matched case-insensitively, and attributes other than input and
            // activationMode are ignored. A node with neither attribute gives a Rebind whose Input
            // keeps its default.
            if (node.Name.ToLower() != "rebind")
            {
                return null;
            }

            Rebind rebind = new Rebind();
            foreach (XmlAttribute att in node.Attributes!)
            {
                if (att.Name == "input")
                {
                    rebind.Input = att.Value.Trim();
                }
                else if (att.Name == "activationMode")
                {
                    rebind.ActivationMode = att.Value;
                }
            }

            return rebind;
        }

        public object Clone()
        {
            // Type and Instance are recomputed by the Input setter, not copied.
            return new Rebind()
            {
                Input = this.Input,
                ActivationMode = this.ActivationMode,
                IsDefaultKeybind = this.IsDefaultKeybind
            };
        }

        public bool IsComplete()
        {
            // "js1_x" (five characters, joystick) is complete; "kb1_" is not, being only four
            // long.
            return this.Type != InterfaceType.Unknown && this.Input.Length > 4;
        }
    }
}
