using System.Xml;

namespace AlvoTro.SCXML
{
    /// <summary>
    /// One <actionmap name=".."> of a layout with its actions. Clone is a deep copy, so edits on
    /// a clone do not reach the original.
    /// </summary>
    public class ActionMap : ICloneable
    {
        public string Name { get; set; } = "";
        public List<Action> Actions { get; set; } = new List<Action>();

        /// <summary>
        /// Returns null when the node is not an actionmap with a name.
        /// </summary>
        public static ActionMap? FromNode(XmlNode node)
        {
            string? name = node.Attributes?["name"]?.Value;
            if (node.Name != "actionmap" || string.IsNullOrEmpty(name))
                return null;

            ActionMap actionMap = new ActionMap() { Name = name };

            foreach (XmlNode actionNode in node.SelectNodes("action")!)
            {
                Action action = new Action() { Name = actionNode.Attributes?["name"]?.Value ?? "" };

                foreach (XmlNode rebindNode in actionNode.ChildNodes)
                {
                    Rebind? rebind = Rebind.FromNode(rebindNode);
                    if (rebind != null)
                        action.Rebinds.Add(rebind);
                }

                actionMap.Actions.Add(action);
            }

            return actionMap;
        }

        public object Clone()
        {
            return new ActionMap()
            {
                Name = Name,
                Actions = Actions.Select(action => (Action)action.Clone()).ToList()
            };
        }
    }

    /// <summary>
    /// One <action name=".."> of an action map with its rebinds. Clone copies the rebinds.
    /// </summary>
    public class Action : ICloneable
    {
        public string Name { get; set; } = "";
        public List<Rebind> Rebinds { get; set; } = new List<Rebind>();

        public object Clone()
        {
            return new Action()
            {
                Name = Name,
                Rebinds = Rebinds.Select(rebind => (Rebind)rebind.Clone()).ToList()
            };
        }
    }
}
