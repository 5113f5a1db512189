using System.Diagnostics;
using System.Reflection;

namespace GarviNex.Launcher;

public static class Helper
{
    /// <summary>
    /// The product version of the assembly or executable at the path, of the launcher when null,
    /// without the "+commit" part, as the app's About shows it.
    /// </summary>
    public static string GetAssemblyVersion(string? path)
    {
        string? version = path == null
            ? Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            : FileVersionInfo.GetVersionInfo(path).ProductVersion;
        version ??= "0.0.0";
        if (version.IndexOf("+") != -1)
            version = version.Substring(0, version.IndexOf("+"));
        return Version.TryParse(version, out var parsed) ? parsed.ToString() : version;
    }

    /// <summary>Line 2 of build.txt beside the executable, as the app's About reads it; "" without it.</summary>
    public static string GetBuildTime()
    {
        var path = Path.Join(AppContext.BaseDirectory, "build.txt");
        if (File.Exists(path))
        {
            var lines = File.ReadAllText(path).Split("\n");
            if (lines.Length >= 2 && DateTime.TryParse(lines[1].Trim(), out var buildTime))
                return buildTime.ToShortDateString() + " " + buildTime.ToShortTimeString();
        }
        return "";
    }
}
