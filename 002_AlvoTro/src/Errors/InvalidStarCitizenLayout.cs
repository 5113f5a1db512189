namespace AlvoTro.Errors;

using System.Xml;

/// <summary>
/// Invalid star citizen XML layout error.
/// </summary>
public class InvalidStarCitizenLayout : XmlException
{
	/// <summary>
	/// Invalid star citizen XML layout error.
	/// </summary>
	/// <param name="message"></param>
	public InvalidStarCitizenLayout(string message)
		: base("Invalid star citizen layout: " + message)
	{
	}
	/// <summary>
	/// Invalid star citizen XML layout error.
	/// </summary>
	public InvalidStarCitizenLayout()
		: base("Invalid star citizen layout")
	{

	}
}
