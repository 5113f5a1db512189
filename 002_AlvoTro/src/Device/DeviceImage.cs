using System.Xml;
using System.Xml.Serialization;

namespace AlvoTro.Device;

/// <summary>
/// Read with XmlSerializer; public settable members map to elements unless marked XmlIgnore.
/// </summary>
[XmlRoot()]
public class DeviceImage
{
	/// <summary>
	/// The version number, only for internal use
	/// </summary>
	[XmlAttribute()]
	public int Version = 1;
	/// <summary>
	/// The image source file path
	/// </summary>
	public string Image { get; set; } = "";
	/// <summary>
	/// Gets the first reader friendly product name
	/// </summary>
	[XmlIgnore]
	public string FirstProduct { 
		get
		{
			if (Products.Count > 0)
			{
				return Products[0];
			}
			return "";
		} 
	}
	/// <summary>
	/// Gets the alternative product names, could be an empty collection
	/// </summary>
	[XmlIgnore]
	public string[] AlternativeProducts
	{
		get
		{
			if (Products.Count > 1)
			{
				return Products.GetRange(1, Products.Count - 1).ToArray();	
			}
			return new string[0];
		}
	}
	/// <summary>
	/// The product names
	/// </summary>
	[XmlArrayItem("Name")]
	public List<string> Products { get; set; } = new ();
	/// <summary>
	/// The list of <see cref="ImageHotspot"/>
	/// </summary>
	[XmlArrayItem("Hotspot")]
	public List<ImageHotspot> Hotspots { get; set; } = new ();
	/// <summary>
	/// The xml file source its being loaded from
	/// </summary>
	[XmlIgnore]
	public Uri Source { get; set; }
	/// <summary>
	/// The path to the image, not from the source
	/// </summary>
	[XmlIgnore]
	public Uri ImagePath { 
		get
		{
			// The last segment of the source URI is swapped for Image, so the picture is resolved
			// beside its XML file: .../x.xml with Image b.png gives .../b.png. Source must be set
			// first.
			string[] frags = Source.ToString().Split('/');
			frags[frags.Length - 1] = Image;
			return new Uri(string.Join('/', frags));
		}
	}

	/// <summary>
	/// Gets a DeviceImage from a XML stream
	/// </summary>
	/// <param name="stream">The stream to read from</param>
	/// <param name="source">The xml file name</param>
	/// <returns>An instance of this class</returns>
	public static DeviceImage FromStream(Stream stream, Uri source)
	{
		DeviceImage? deviceImage = null;
		XmlSerializer serializer = new XmlSerializer(typeof(DeviceImage));
		try
		{
			if (serializer.Deserialize(stream) is DeviceImage xmlobj)
			{
				deviceImage = xmlobj;
				deviceImage.Source = source;
			}
		}
		catch (Exception ex)
		{
			// Read errors are reported to the user and give null, unlike FromFile, which lets them
			// throw.
			NotifyUser.Error("Unable to read device", ex);
		}
		return deviceImage;
	}
	/// <summary>
	/// Gets a DeviceImage from a XML file path
	/// </summary>
	/// <param name="filename">The file name to get data from</param>
	/// <returns>An instance based on the xml from the file</returns>
	public static DeviceImage FromFile(string filename)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(DeviceImage));
		using XmlReader reader = XmlReader.Create(filename);
		DeviceImage devImage = (DeviceImage)serializer.Deserialize(reader);
		if (devImage != null)
		{
			devImage.Source = new Uri(filename);
		}
		return devImage;
	}
}
