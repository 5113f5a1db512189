/*
 * Holds the three attributes of one layout options entry and writes them out as an options
 * element; the XmlAttribute marks make an XmlSerializer write these fields as attributes too.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AlvoTro.SCXML
{
    /// <summary>
    /// Write-side model of a layout's <options type=".." instance=".." Product=".."/> entry.
    /// </summary>
    public class Options
    {
        [XmlAttribute]
        public string type = "";
        [XmlAttribute]
        public string instance = "";
        [XmlAttribute]
        public string Product = "";

        /// <summary>
        /// The element is created by doc but not appended, so the caller must insert it. The
        /// attribute names match what DeviceInstance.FromNode reads, including the capital P of
        /// Product.
        /// </summary>
        public XmlNode ToXml(XmlDocument doc)
        {
            XmlElement options = doc.CreateElement("options");
            options.SetAttribute("type", type);
            options.SetAttribute("instance", instance);
            options.SetAttribute("Product", Product);
            return options;
        }
    }
}
