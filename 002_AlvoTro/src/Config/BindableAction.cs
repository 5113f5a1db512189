/*
 * Describes one bindable input action, read either by XmlSerializer through the attribute mappings
 * or by hand from a raw XML node through FromXmlNode. FromXmlNode walks the node's attributes
 * case-insensitively and treats the action as an analog axis unless a press, hold or
 * activation-mode attribute marks it a button. It also links the action to the group that parsed
 * it. ToString uses that group link to prefix the group's title or name, and Clone carries the
 * link over. None is a shared default instance whose strings are all empty.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;

namespace AlvoTro.Config
{
    public class BindableAction : ICloneable
    {
        [XmlAttribute] public string Name { get; set; } = "";
        /// <summary>
        /// Title is stored as the element's text content rather than as an attribute, so the
        /// action's label sits between the tags.
        /// </summary>
        [XmlText] public string Title { get; set; } = "";
        [XmlAttribute] public string Description { get; set; } = "";
        [XmlAttribute] public string Tags { get; set; } = "";
        [XmlAttribute] public string InputType { get; set; } = "";
        [XmlAttribute] public string Mode { get; set; } = "";
        /// <summary>
        /// The three default bindings stay null when absent, unlike the other strings, which
        /// default to empty.
        /// </summary>
        [XmlAttribute("Keyboard")] public string? DefaultKeyboard { get; set; }
        [XmlAttribute("Gamepad")] public string? DefaultGamepad { get; set; }
        [XmlAttribute("Joystick")] public string? DefaultJoystick { get; set; }
        [XmlAttribute("Category")] public string Category { get; set; } = "";
        [XmlAttribute("OptionGroup")] public string OptionGroup { get; set; } = "";
        /// <summary>
        /// XmlSerializer writes a string array attribute as one space-separated value, which
        /// matches the Split on a single space in FromXmlNode.
        /// </summary>
        [XmlAttribute("States")]
        public string[] States
        {
            // Both accessors turn null into an empty array, so callers never see null here.
            get => _states ?? Array.Empty<string>();
            set => _states = value ?? Array.Empty<string>();
        }
        private string[]? _states = Array.Empty<string>();

        /// <summary>
        /// Only FromXmlNode and Clone set this; both constructors leave it null.
        /// </summary>
        [XmlIgnore] public BindableGroup? BindableGroup { get; private set; }
        public BindableAction()
        {
        }

        public BindableAction(string name, string title, string description, string tags)
        {
            this.Name = name;
            this.Title = title;
            this.Description=description;
            this.Tags=tags;
            this.States = [];
        }

        /// <summary>
        /// Unknown attribute names are skipped, so any node yields an action. A node with no
        /// attribute collection returns early with only InputType and the group set.
        /// </summary>
        public static BindableAction FromXmlNode(XmlNode node, BindableGroup? bindableGroup = null)
        {
            BindableAction bindableAction = new BindableAction();
            bindableAction.InputType = "axis"; // By default, set it to analog
            bindableAction.BindableGroup = bindableGroup;

            if (node.Attributes == null)
                return bindableAction;

            foreach (XmlAttribute attribute in node.Attributes)
            {
                // Lower-casing the name makes matching case-insensitive, so UILabel, uiLabel and
                // uilabel all set Title.
                switch (attribute.Name.ToLower())
                {
                    case "name":
                        bindableAction.Name = attribute.Value;
                        break;
                    case "uilabel":
                        bindableAction.Title = attribute.Value;
                        break;
                    case "uidescription":
                        bindableAction.Description = attribute.Value;
                        break;
                    // Any of these three marks the action a button. For example, onHold alone
                    // gives InputType button with Mode still empty, while activationMode also
                    // copies its value into Mode.
                    case "onpress":
                    case "activationmode":
                    case "onhold":
                        bindableAction.InputType = "button";
                        // Only set mode when its the ActivationMode
                        if (!attribute.Name.ToLower().Equals("activationmode"))
                            break;
                        bindableAction.Mode = attribute.Value;
                        break;
                    case "keyboard":
                        // Binding, category and option group values are trimmed; name, label and
                        // description are kept exactly as written.
                        bindableAction.DefaultKeyboard = attribute.Value.Trim();
                        break;
                    case "joystick":
                        bindableAction.DefaultJoystick = attribute.Value.Trim();
                        break;
                    case "gamepad":
                        bindableAction.DefaultGamepad = attribute.Value.Trim();
                        break;
                    case "category":
                        bindableAction.Category = attribute.Value.Trim();
                        break;
                    case "optiongroup":
                        bindableAction.OptionGroup = attribute.Value.Trim();
                        break;
                    case "states":
                        // A value of "on off" gives the two states on and off.
                        bindableAction.States = attribute.Value.Split(" ");
                        break;

                    // Unsupported
                    case "nomodifiers":
                    case "onrelease":
                    case "mouse":
                    case "uicategory":
                    case "holdtriggerdelay":
                    case "useanalogcompare":
                    case "analogcompareval":
                    case "holdrepeatdelay":
                    case "analogcompareop":
                        continue;
                    default:
                        // Not unexpected unknown types. Examples: Healthy, HealthType, Cooler, OverClock, CarryItemType, RadarType, Radar, Power, etc.
                        continue;
                }
            }
            return bindableAction;
        }

        public object Clone()
        {
            return new BindableAction(){
                Name = this.Name,
                Description = this.Description,
                Title = this.Title,
                Tags = this.Tags,
                InputType = this.InputType,
                Mode = this.Mode,
                DefaultKeyboard = this.DefaultKeyboard,
                DefaultJoystick = this.DefaultJoystick,
                DefaultGamepad = this.DefaultGamepad,
                States = this.States,
                BindableGroup = this.BindableGroup
            };
        }
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (this.BindableGroup != null)
            {
                // With a group titled Flight and an action with an empty Title named v_brake, the
                // result is Flight>v_brake. An empty group title falls back to the group's Name.
                sb.Append((string.IsNullOrEmpty(this.BindableGroup.Title) ? this.BindableGroup.Name : this.BindableGroup.Title) + ">");
            }
            sb.Append(string.IsNullOrEmpty(Title) ? Name : Title);
            return sb.ToString();
        }

        public static BindableAction None = new BindableAction();
    }
}
