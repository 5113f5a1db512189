/*
 * Combines channel-filtered version queries with file and directory operations, so callers reach
 * version lists and storage through one interface. Version lookups return tasks, while the file
 * operations are synchronous.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GarviNex.Launcher.Repository;

public interface IRepository {
    public Task<List<QUAREBEXVersion>> GetRepositoryVersions(List<string> channels);
    public bool FileExists(string path);
    public string FileReadAllText(string path);
    public void FileWriteAllText(string path, string contents);
    public string[] GetFiles(string path);
    public Stream FileOpenWrite(string path);
    public void FileDelete(string path);
    public void FileMove(string source, string destination);
    public bool DirectoryExists(string path);
    public void CreateDirectory(string path);
    /// <summary>
    /// Omitting recursive passes false.
    /// </summary>
    public void DirectoryDelete(string path, bool recursive = false);
    public string CurrentDirectory();
    public void RenameFile(string from, string to);
    public List<QUAREBEXVersion> ParseList(string list);
    /// <summary>
    /// The nullable return type lets an implementation report that no matching version exists.
    /// </summary>
    public Task<QUAREBEXVersion?> GetNewestVersion(List<string> includeChannels);
    public Task<string> GetVersionChangeLog(QUAREBEXVersion version);
}
