/*
 * Downloads a version's package over HTTP into the temp folder, then unpacks it into the install
 * folder. The unpacking happens in-process for .zip or .tar.gz files, or through the subclass's
 * RunElevated. It then records the installed version in the configuration. Progress is reported
 * through OnInstallationUpdate: 0 to 90 while downloading, 90 while installing and 100 when done.
 * install replaces _cancel and stores its task in _installation, so CancelUpdate cancels and
 * awaits whichever install started last. Log appends timestamped lines under a lock, because the
 * install may run on a pool thread while the UI writes too.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GarviNex.Launcher.Models;
using GarviNex.Launcher.Repository;

namespace GarviNex.Launcher;

/// <summary>
/// Installs, updates and starts GarviNex in Configuration.InstallFolder. Errors of an install are
/// logged and reported as a cancelled install, never thrown.
/// </summary>
public abstract class Launcher
{
    /// <summary>
    /// A new source is made by each install, so a cancel from an earlier install does not stop the
    /// next one.
    /// </summary>
    private CancellationTokenSource _cancel = new CancellationTokenSource();
    /// <summary>
    /// Starts out completed, so CancelUpdate before any install returns at once.
    /// </summary>
    private Task _installation = Task.CompletedTask;
    protected readonly IRepository _repository;

    public Configuration Configuration { get; }
    public Log Logger { get; }
    public event InstallationUpdateEventHandler? OnInstallationUpdate;

    /// <summary>The app's executable in the install folder.</summary>
    protected abstract string AppFileName { get; }
    /// <summary>Unpacks the downloaded package into the install folder with admin rights; true when it did.</summary>
    protected abstract bool RunElevated(string package);

    protected Launcher(Configuration configuration, IRepository repository)
    {
        Configuration = configuration;
        _repository = repository;
        // The log goes to the same LocalApplicationData folder where Configuration keeps
        // launcher.conf.
        Logger = new Log(Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarviNex", "launcher.log"));
    }

    /// <summary>
    /// This is computed on each use, so a changed InstallFolder is followed without rebuilding the
    /// launcher.
    /// </summary>
    private string appPath => Path.Join(Configuration.InstallFolder, AppFileName);

    /// <summary>Null when the app is not in the install folder.</summary>
    public QUAREBEXVersion? GetCurrentVersion()
    {
        // The check goes through the repository, so a repository double can decide whether an
        // install exists.
        if (!_repository.FileExists(appPath))
            return null;
        // Installed by something else than this launcher: the app's own version.
        var version = string.IsNullOrEmpty(Configuration.InstalledVersion) ? Helper.GetAssemblyVersion(Path.Join(Configuration.InstallFolder, "GarviNex.Shared.dll")) : Configuration.InstalledVersion;
        // The version goes into the last path segment because QUAREBEXVersion reads the number
        // from the file name. For example, "1.2.3" becomes ".../GarviNex-1.2.3". InstallFolder
        // must be a rooted path, because new Uri does not accept a relative one.
        return new QUAREBEXVersion(new Uri(Path.Join(Configuration.InstallFolder, "GarviNex-" + version)));
    }

    public Task InstallVersion(QUAREBEXVersion version)
    {
        // The task is stored so that CancelUpdate can await it; the caller may await it too.
        return _installation = install(version, false);
    }

    public void StartElevatedInstallation(QUAREBEXVersion version)
    {
        // This runs on the thread pool because RunElevated blocks in WaitForExit until the
        // elevated process ends.
        _installation = Task.Run(() => install(version, true));
    }

    /// <summary>Stops a running install and waits for it; raises no event.</summary>
    public async Task CancelUpdate()
    {
        // Only the token of the latest install is cancelled. install catches
        // OperationCanceledException, so the await below does not throw on cancellation.
        _cancel.Cancel();
        await _installation;
    }

    public void RejectVersion(QUAREBEXVersion version)
    {
        // A version with no number stores null, which Save writes as an empty "MUTEUPDATE=" value.
        Configuration.MutedVersion = version.Version?.ToString();
        Configuration.Save();
    }

    /// <summary>Starts the installed app without waiting for it.</summary>
    public void Launch()
    {
        Logger.WriteLine("Launching " + appPath);
        try
        {
            // The working directory is set so the app resolves relative files against its install
            // folder, not the launcher's.
            Process.Start(new ProcessStartInfo(appPath) { WorkingDirectory = Configuration.InstallFolder });
        }
        catch (Exception e)
        {
            Logger.WriteLine("Launch failed: " + e.Message);
        }
    }

    private async Task install(QUAREBEXVersion version, bool elevated)
    {
        // The token is read right below, so a CancelUpdate that runs before this line cancels the
        // previous source and not this install.
        _cancel = new CancellationTokenSource();
        try
        {
            // The download covers progress 0 to 90; the file path comes back only once the whole
            // body is written.
            var package = await download(version, _cancel.Token);
            update(new InstallationUpdateEventArgs { Progress = 90, Description = "Installing" });
            if (elevated)
            {
                // A false result is turned into an exception, so it takes the same "Update failed"
                // path as other errors.
                if (!RunElevated(package))
                    throw new Exception("the elevated installer failed");
            }
            else if (package.EndsWith(".zip"))
            {
                // Passing true overwrites files that already exist, so an update replaces the
                // installed files in place.
                ZipFile.ExtractToDirectory(package, Configuration.InstallFolder, true);
            }
            else
            {
                // Any package not ending in .zip is treated as gzip-compressed tar.
                using var archive = new GZipStream(File.OpenRead(package), CompressionMode.Decompress);
                TarFile.ExtractToDirectory(archive, Configuration.InstallFolder, true);
            }
            // The package is removed only after unpacking succeeded, because any earlier exception
            // jumps to the catch blocks.
            File.Delete(package);
            // This is stored so GetCurrentVersion reports this version instead of reading the
            // app's DLL.
            Configuration.InstalledVersion = version.Version?.ToString();
            Configuration.Save();
            Logger.WriteLine("Installed " + version);
            update(new InstallationUpdateEventArgs { Progress = 100, Description = "Installed", IsComplete = true });
        }
        catch (OperationCanceledException)
        {
            // A cancel raises no event; the caller of CancelUpdate already knows the install
            // stopped.
            Logger.WriteLine("Update cancelled");
        }
        catch (Exception e)
        {
            Logger.WriteLine("Update failed: " + e.Message);
            // A failure is reported as cancelled with Progress 0, which matches how
            // InstallationUpdateEventArgs describes failures.
            update(new InstallationUpdateEventArgs { Description = "Update failed", IsCancelled = true });
        }
    }

    private async Task<string> download(QUAREBEXVersion version, CancellationToken token)
    {
        // The temp file takes the URL's last segment as its name, so downloading the same version
        // again overwrites the earlier file.
        var file = Path.Join(Path.GetTempPath(), Path.GetFileName(version.Url.LocalPath));
        using var client = new HttpClient();
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed in chunks
        // and the length is known before reading.
        using var response = await client.GetAsync(version.Url, HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();
        // When the server sends no Content-Length, the value is 0 and no download progress is
        // reported.
        var length = response.Content.Headers.ContentLength ?? 0;
        using var source = await response.Content.ReadAsStreamAsync(token);
        using var target = File.Create(file);
        // An 81920-byte buffer stays below the 85000-byte limit for the large object heap.
        var buffer = new byte[81920];
        long done = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, token)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), token);
            done += read;
            // done is a long, so done * 90 does not overflow on large files. For example, done 500
            // of length 1000 gives 500 * 90 / 1000 = 45.
            if (length > 0)
                update(new InstallationUpdateEventArgs { Progress = (int)(done * 90 / length), Description = "Downloading" });
        }
        return file;
    }

    /// <summary>
    /// Raised on the UI thread when the launcher's window runs, so the bindings follow and the
    /// handler may shut the window down.
    /// </summary>
    private void update(InstallationUpdateEventArgs args)
    {
        // Invoke waits until the handler has run, so the install cannot go ahead of the UI.
        // Without a desktop lifetime, handlers run on the install's own thread.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
            Dispatcher.UIThread.Invoke(() => OnInstallationUpdate?.Invoke(this, args));
        else
            OnInstallationUpdate?.Invoke(this, args);
    }
}

/// <summary>Lines appended to launcher.log; safe from the install thread.</summary>
public class Log
{
    private readonly string _path;
    /// <summary>
    /// This is one lock per Log instance; two Log objects on the same path do not serialize against
    /// each other.
    /// </summary>
    private readonly object _lock = new object();

    public Log(string path)
    {
        _path = path;
    }

    public void WriteLine(string line)
    {
        lock (_lock)
        {
            // The folder is created on every write, so the first line works even when the folder
            // does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.AppendAllText(_path, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
        }
    }
}
