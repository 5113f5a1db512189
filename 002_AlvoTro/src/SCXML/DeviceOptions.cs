using System.Xml;

namespace AlvoTro.SCXML
{
    /// <summary>
    /// One <deviceoptions name=".."> of a layout: the device name and the attributes of each of
    /// its <option> entries (input, deadzone, saturation, ...).
    /// </summary>
    public class DeviceOptions
    {
        public string Name { get; set; } = "";
        public List<Dictionary<string, string>> Options { get; set; } = new List<Dictionary<string, string>>();

        public static DeviceOptions FromNode(XmlNode node)
        {
            DeviceOptions deviceOptions = new DeviceOptions() { Name = node.Attributes?["name"]?.Value ?? "" };

            foreach (XmlNode option in node.SelectNodes("option")!)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (XmlAttribute attribute in option.Attributes!)
                {
                    attributes[attribute.Name] = attribute.Value;
                }
                deviceOptions.Options.Add(attributes);
            }

            return deviceOptions;
        }
    }
}
