using System.IO;
using System.Linq;

namespace GarviNex;

public static class FilenameHelper
{
    /// <summary>
    /// Drops every character that is not allowed in a file name, e.g. "A/B by C.xml" gives
    /// "AB by C.xml".
    /// </summary>
    public static string GetValidFilename(string name)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*");
        return new string(name.Where(c => !invalid.Contains(c)).ToArray());
    }
}
