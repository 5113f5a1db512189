using GarviNex.Launcher.Repository;

namespace GarviNex.Launcher.Models;

/// <summary>
/// The launcher's settings in launcher.conf beside the app's config.xml. The app reads the same
/// file (GarviNex.LauncherConfigReader): only KEY=value lines, no blank lines, no '=' in values.
/// </summary>
public class Configuration
{
    public const string CONF_FILE = "launcher.conf";
    public const string DEFAULT_REPOSITORY = "https://update.garvinex.example/";

    private readonly IRepository _repository;
    private readonly string _folder = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviNex");

    public string InstallFolder { get; set; } = "";
    /// <summary>Comma separated in the file.</summary>
    public List<string> UpdateChannels { get; set; } = new List<string> { "release" };
    /// <summary>The version "Not now" was answered to, readable ("1.2.3"); the app shows and clears it.</summary>
    public string? MutedVersion { get; set; }
    /// <summary>The version the launcher installed last, readable.</summary>
    public string? InstalledVersion { get; set; }
    /// <summary>Base address of the update repository.</summary>
    public string Repository { get; set; } = DEFAULT_REPOSITORY;

    public Configuration(IRepository repository)
    {
        _repository = repository;
        var path = Path.Join(_folder, CONF_FILE);
        if (!_repository.FileExists(path))
            return;
        foreach (var line in _repository.FileReadAllText(path).Split('\n'))
        {
            var kvp = line.Split('=', 2);
            if (kvp.Length < 2)
                continue;
            var value = kvp[1].Trim();
            switch (kvp[0].Trim())
            {
                case "INSTALLFOLDER": InstallFolder = value; break;
                case "UPDATECHANNELS": UpdateChannels = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(); break;
                case "MUTEUPDATE": MutedVersion = value; break;
                case "INSTALLEDVERSION": InstalledVersion = value; break;
                case "REPOSITORY": Repository = value; break;
            }
        }
    }

    public void Save()
    {
        _repository.CreateDirectory(_folder);
        _repository.FileWriteAllText(Path.Join(_folder, CONF_FILE),
            "INSTALLFOLDER=" + InstallFolder + "\n" +
            "UPDATECHANNELS=" + string.Join(",", UpdateChannels) + "\n" +
            "MUTEUPDATE=" + MutedVersion + "\n" +
            "INSTALLEDVERSION=" + InstalledVersion + "\n" +
            "REPOSITORY=" + Repository + "\n");
    }
}
