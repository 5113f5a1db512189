namespace GarviNex.Launcher;

public class LocalRepository : RemoteRepository
{

    public async Task<List<QUAREBEXVersion>> GetRepositoryVersions()
    {
        // Runs on a worker thread so the directory scan and parsing stay off the caller's thread.
        return await Task.Run(() =>
        {

            var versions = new List<QUAREBEXVersion>();
            // 1. Get the list of files in the repository
            var files = GetFiles("versions");
            // The sort compares whole strings, not numbers, so "10" sorts before "9".
            files = files.Order().ToArray();

            // 2. For each file, parse it as a version.
            foreach (var file in files)
            {
                // GetFiles returns paths that start with "versions", relative to the working
                // directory, so joining them with it gives a full path.
                var version = QUAREBEXVersion.FromUrlString(System.IO.Path.Join(CurrentDirectory(), file));
                // Files that do not parse as a version are skipped without an error.
                if (version != null) versions.Add(version);
            }
            return versions;
        });
    }

    public List<QUAREBEXVersion> ParseList(string list)
    {
        return new List<QUAREBEXVersion>();
    }
}
