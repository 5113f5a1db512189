/*
 * XML-serialisable marker on a device image: X, Y and R are written as attributes and the button
 * name as the element's text; the empty constructor is the one XmlSerializer uses.
 */
using System.Xml.Serialization;

namespace AlvoTro.Device;

public class ImageHotspot
{
    [XmlAttribute] public int X { get; set; }
    [XmlAttribute] public int Y { get; set; }
    [XmlAttribute] public int R { get; set; }
    [XmlText] public string Button { get; set; } = "";

    public ImageHotspot()
    {

    }

    public ImageHotspot(string button, int x = 0, int y = 0)
    {
        // R is not set here and stays 0.
        Button = button;
        X = x;
        Y = y;
    }
}
