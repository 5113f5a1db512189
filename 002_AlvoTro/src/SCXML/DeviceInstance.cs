using AlvoTro.Device;
using System.Xml;

namespace AlvoTro.SCXML
{
    /// <summary>
    /// One device entry of a layout, <options type=".." instance=".." Product="Name  {GUID}"/>,
    /// or a detected device described the same way. Two entries are equal when type and hardware
    /// id match; the instance number is not compared.
    /// </summary>
    public class DeviceInstance
    {
        /// <summary>
        /// Lower case: "keyboard", "mouse", "joystick" or "gamepad".
        /// </summary>
        public string Type { get; set; } = "";
        /// <summary>
        /// Instance number as text.
        /// </summary>
        public string Instance { get; set; } = "";
        public Guid HardwareId { get; set; }
        public string Product { get; set; } = "";
        public bool Detected { get; set; }

        public static DeviceInstance FromDevice(IDevice device)
        {
            return new DeviceInstance()
            {
                Type = device.Type.ToString().ToLower(),
                Instance = device.Instance.ToString(),
                HardwareId = device.HardwareId,
                Product = device.Name
            };
        }

        /// <summary>
        /// Reads an /ActionMaps/options node; the Product attribute holds the name and the
        /// hardware id in braces.
        /// </summary>
        public static DeviceInstance FromNode(XmlNode node)
        {
            DeviceInstance instance = new DeviceInstance();

            foreach (XmlAttribute attribute in node.Attributes!)
            {
                switch (attribute.Name)
                {
                    case "type":
                        instance.Type = attribute.Value; break;
                    case "instance":
                        instance.Instance = attribute.Value; break;
                    case "Product":
                        int brace = attribute.Value.LastIndexOf('{');
                        if (brace == -1)
                        {
                            instance.Product = attribute.Value.Trim();
                            break;
                        }
                        instance.Product = attribute.Value[..brace].Trim();
                        Guid.TryParse(attribute.Value[brace..].Trim(), out Guid id);
                        instance.HardwareId = id;
                        break;
                }
            }

            return instance;
        }

        public static DeviceInstance CreateDefault(DeviceType type, int instance)
        {
            return new DeviceInstance()
            {
                Type = type.ToString().ToLower(),
                Instance = instance.ToString()
            };
        }

        public bool Equals(IDevice? device)
        {
            return device != null && Type == device.Type.ToString().ToLower() && HardwareId == device.HardwareId;
        }

        public bool Equals(DeviceInstance? other)
        {
            return other != null && Type == other.Type && HardwareId == other.HardwareId;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceInstance);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, HardwareId);
        }
    }
}
