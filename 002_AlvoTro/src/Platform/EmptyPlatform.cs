/*
 * A platform that does nothing, used where no real host is set. Dialogs complete at once with ""
 * and logging methods discard their input. Events are declared but never raised. File and
 * directory members pass straight through to System.IO, so their exceptions reach the caller.
 * Registered modules are kept only in a list, and GetModule searches that list.
 */
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Navigation;

namespace AlvoTro.Platform
{
    /// <summary>
    /// Platform that does nothing, used at design time and before the host sets a real one.
    /// Dialogs return empty text, logging is discarded, and file access goes straight to System.IO.
    /// </summary>
    public class EmptyPlatform : IPlatform
    {
        /// <summary>
        /// false tells callers there is no user interface behind this platform.
        /// </summary>
        public bool IsUI => false;
        public Config.Config Config { get; } = new Config.Config();

#pragma warning disable CS0067 // never raised
        /// <summary>
        /// None of these events is raised, so subscribing to them has no effect.
        /// </summary>
        public event ConfigLoadedEventHandler? ConfigLoaded;
        public event LanguageEventHandler? LanguageLoaded;
        public event ConfigSettingUpdatedEventHandler? ConfigSettingUpdated;
        public event EventHandler? OnApplicationExit;
        public event ModuleLoadedEventHandler? ModuleRegistered;
        public event ModuleReadyEventHandler? ModuleReady;
        public event EventHandler? Initialized;
        public event Action<object, SystemStatusMessageChangedEventArgs>? SystemStatusMessageChanged;
#pragma warning restore CS0067

        /// <summary>
        /// Completed tasks let callers await these members without blocking.
        /// </summary>
        public Task SetClipboard(string text) => Task.CompletedTask;
        /// <summary>
        /// "" stands for "nothing chosen", whatever title or folder is passed.
        /// </summary>
        public Task<string> SelectFolderAsync(string title, string suggestedFolderLocation) => Task.FromResult("");
        public Task<string> OpenFileAsync(PlatformFileTypeGroup[] fileTypes) => Task.FromResult("");
        public Task<string> SaveFileAsync(PlatformFileTypeGroup[] fileTypes) => Task.FromResult("");
        /// <summary>
        /// The null-forgiving operator hides the null here, so member access on the result throws
        /// NullReferenceException.
        /// </summary>
        public IAssetManager Assets() => null!;
        public void Initialize() { }

        public ILogger Log { get; } = new DebugLogger();
        public LogType LogType => LogType.None;
        public LogLevel LogLevel => LogLevel.Low;
        /// <summary>
        /// The logging methods ignore their arguments, and Status shows nothing.
        /// </summary>
        public void Error(string message, Exception? e = null, LogLevel level = LogLevel.Low) { }
        public void Info(string message, LogLevel level = LogLevel.High) { }
        public void Warn(string message, LogLevel level = LogLevel.Normal) { }
        public void Debug(string message, LogType type = LogType.Debug, LogLevel level = LogLevel.Normal) { }
        public void Status(string message) { }

        /// <summary>
        /// This property also returns null behind the null-forgiving operator.
        /// </summary>
        public IRepositoryService RepositoryService => null!;
        public DeviceManager DeviceManager { get; } = new DeviceManager();
        public Navigator Navigator { get; } = new Navigator();
        public string SystemMessage => "";

        /// <summary>
        /// Modules are kept in the order they were registered; adding the same module twice adds it
        /// twice.
        /// </summary>
        private readonly List<BaseModule> modules = new List<BaseModule>();
        public void RegisterModule(BaseModule module) => modules.Add(module);
        /// <summary>
        /// This returns the first registered module of type T or a subtype, and null when there is
        /// none.
        /// </summary>
        public T GetModule<T>() where T : BaseModule => modules.OfType<T>().FirstOrDefault()!;

        public bool FileExists(string filename) => File.Exists(filename);
        public void FileDelete(string filename) => File.Delete(filename);
        /// <summary>
        /// File.Move throws when the target already exists.
        /// </summary>
        public void FileMove(string from, string to) => File.Move(from, to);
        public Stream FileOpenWrite(string filename) => File.OpenWrite(filename);
        public Stream FileOpenRead(string filename) => File.OpenRead(filename);
        public string FileReadAllText(string filename) => File.ReadAllText(filename);
        public void FileWriteAllText(string filename, string contents) => File.WriteAllText(filename, contents);
        public DateTime FileGetLastWriteTime(string filename) => File.GetLastWriteTime(filename);
        public DateTime FileGetCreationTime(string filename) => File.GetCreationTime(filename);
        public string[] DirectoryGetFiles(string path) => Directory.GetFiles(path);
        public string[] DirectoryGetDirectories(string path) => Directory.GetDirectories(path);
        /// <summary>
        /// Directory.CreateDirectory returns the existing directory without error.
        /// </summary>
        public DirectoryInfo DirectoryCreate(string path) => Directory.CreateDirectory(path);
        /// <summary>
        /// A non-recursive delete throws when the directory is not empty.
        /// </summary>
        public void DirectoryDelete(string path, bool recursive = false) => Directory.Delete(path, recursive);
        public bool DirectoryExists(string path) => Directory.Exists(path);
        /// <summary>
        /// This does nothing, because there is no shell to open the folder in.
        /// </summary>
        public void OpenFolder(string path) { }
    }
}
