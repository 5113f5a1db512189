namespace GarviNex.Converters;

public class ShorterWritePath
{
    private const string MAPPINGS = "Controls/Mappings/";

    /// <summary>
    /// The game's console reads profiles relative to its Controls/Mappings folder, so a write path
    /// inside it becomes that relative path; any other path comes back unchanged.
    /// </summary>
    public string ConvertWritePathToShorter(string writePath)
    {
        string path = writePath.Replace('\\', '/');
        int index = path.IndexOf(MAPPINGS, StringComparison.OrdinalIgnoreCase);
        return index == -1 ? writePath : path.Substring(index + MAPPINGS.Length);
    }
}
