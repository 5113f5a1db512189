using GarviNex.Launcher.Models;
using GarviNex.Launcher.Repository;

namespace GarviNex.Launcher;

/// <summary>
/// The update repository over HTTP, at the address in launcher.conf. The file members work on the
/// local file system (install folder, launcher.conf); LocalRepository inherits them.
/// Unreachable repository: null / empty results, nothing thrown.
/// </summary>
public class RemoteRepository : IRepository
{
    private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private Uri baseUrl => new Uri(new Configuration(this).Repository);

    /// <summary>Each channel's list: GET versions/&lt;channel&gt;/, one package URL a line.</summary>
    public async Task<List<QUAREBEXVersion>> GetRepositoryVersions(List<string> channels)
    {
        var versions = new List<QUAREBEXVersion>();
        foreach (var channel in channels)
        {
            var list = await getText(new Uri(baseUrl, "versions/" + Uri.EscapeDataString(channel) + "/"));
            versions.AddRange(ParseList(list).Where(v => v.Channel == channel));
        }
        return versions;
    }

    public List<QUAREBEXVersion> ParseList(string list)
    {
        var versions = new List<QUAREBEXVersion>();
        foreach (var line in list.Split('\n'))
        {
            // Lines that are no package URL are skipped.
            var version = QUAREBEXVersion.FromUrlString(line.Trim());
            if (version != null) versions.Add(version);
        }
        return versions;
    }

    /// <summary>The highest version of the channels, not the last listed: "1.10" comes after "1.9".</summary>
    public async Task<QUAREBEXVersion?> GetNewestVersion(List<string> includeChannels)
    {
        QUAREBEXVersion? newest = null;
        foreach (var version in await GetRepositoryVersions(includeChannels))
        {
            if (newest == null || newest < version) newest = version;
        }
        return newest;
    }

    /// <summary>The text file beside the package: GarviNex-1.2.3.tar.gz has GarviNex-1.2.3.tar.gz.txt.</summary>
    public async Task<string> GetVersionChangeLog(QUAREBEXVersion version)
    {
        return await getText(new Uri(version.Url.AbsoluteUri + ".txt"));
    }

    private static async Task<string> getText(Uri url)
    {
        try
        {
            return await _client.GetStringAsync(url);
        }
        catch (Exception)
        {
            return "";
        }
    }

    public bool FileExists(string path)
    {
        return System.IO.File.Exists(path);
    }

    public string[] GetFiles(string path)
    {
        return System.IO.Directory.GetFiles(path);
    }

    public bool DirectoryExists(string path)
    {
        return System.IO.Directory.Exists(path);
    }

    public string CurrentDirectory()
    {
        return System.IO.Directory.GetCurrentDirectory();
    }

    public string FileReadAllText(string path)
    {
        return System.IO.File.ReadAllText(path);
    }

    public void FileWriteAllText(string path, string contents)
    {
        System.IO.File.WriteAllText(path, contents);
    }

    public void FileDelete(string path)
    {
        System.IO.File.Delete(path);
    }

    public Stream FileOpenWrite(string path)
    {
        // An existing file is not truncated, so bytes beyond the new data remain.
        return System.IO.File.OpenWrite(path);
    }

    public void CreateDirectory(string path)
    {
        System.IO.Directory.CreateDirectory(path);
    }

    public void DirectoryDelete(string path, bool recursive = false)
    {
        System.IO.Directory.Delete(path, recursive);
    }

    public void RenameFile(string from, string to)
    {
        // Throws if the destination already exists.
        System.IO.File.Move(from, to);
    }

    public void FileMove(string source, string destination)
    {
        RenameFile(source, destination);
    }
}
