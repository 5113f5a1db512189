/*
 * Holds a named group of bindable actions, filled either by XmlSerializer from Action child
 * elements or by hand through FromXmlNode. FromXmlNode reads the group's name, label and category
 * attributes. It then parses each child action node, passing itself so every parsed action links
 * back to this group. Clone copies the group's fields and clones each action into a new list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace AlvoTro.Config
{
    public class BindableGroup : ICloneable
    {
        [XmlAttribute] public string Name { get; set; } = "";
        [XmlAttribute] public string Title { get; set; } = "";
        [XmlAttribute] public string Category { get; set; } = "";

        [XmlElement("Action")]
        public List<BindableAction> Actions { get; set; } = [];

        public BindableGroup()
        {
        }

        // None
        private BindableGroup(object _)
        {
        }

        public BindableGroup(string name, string title, string category)
        {
            Name = name;
            Title = title;
            Category = category;
        }

        public static BindableGroup FromXmlNode(XmlNode node)
        {
            BindableGroup bindableGroup = new BindableGroup();

            // Attribute names are compared case-insensitively, and any other attribute is ignored.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name.ToLower().Equals("name"))
                {
                    bindableGroup.Name = attribute.Value;
                }
                else if (attribute.Name.ToLower().Equals("uilabel"))
                {
                    bindableGroup.Title = attribute.Value;
                }
                else if (attribute.Name.ToLower().Equals("uicategory"))
                {
                    bindableGroup.Category = attribute.Value;
                }
            }

            // The XPath selects only direct child elements named action. XPath name matching is
            // case-sensitive, so Action or ACTION children are not picked up here.
            XmlNodeList actionListXml = node.SelectNodes("action");
            if (actionListXml == null)
                return bindableGroup;

            foreach (var item in actionListXml)
            {
                BindableAction action = BindableAction.FromXmlNode((XmlNode)item, bindableGroup);
                bindableGroup.Actions.Add(action);
            }
            return bindableGroup;
        }

        public object Clone()
        {
            System.Collections.Generic.List<BindableAction> actions = new System.Collections.Generic.List<BindableAction>();
            foreach (var action in this.Actions)
            {
                actions.Add(action.Clone() as BindableAction);
            }
            return new BindableGroup()
            {
                Name = this.Name,
                Title = this.Title,
                Category = this.Category,
                Actions = actions
            };
        }

        public static BindableGroup None = new BindableGroup(null);
    }
}
