/*
 * Describes the host services the rest of the program relies on: the loaded Config and the events
 * for config, language, settings, modules and status messages; dialogs for the clipboard, folders
 * and files; logging with a LogType flag mask and a LogLevel; the repository, device manager and
 * navigator; a module registry queried by type through GetModule; and file and directory helpers.
 * Each LogType value is a single bit, so several combine with |, and LogLevel values are ordered
 * integers.
 */
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Navigation;
using AlvoTro.SCXML;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace AlvoTro.Platform
{
    public interface IPlatform
    {
        bool IsUI { get; }
        Config.Config Config { get; }

        event ConfigLoadedEventHandler ConfigLoaded;
        event LanguageEventHandler LanguageLoaded;
        event ConfigSettingUpdatedEventHandler ConfigSettingUpdated;
        event EventHandler OnApplicationExit;
        event ModuleLoadedEventHandler ModuleRegistered;
        event ModuleReadyEventHandler ModuleReady;
        event EventHandler Initialized;
        event Action<object, SystemStatusMessageChangedEventArgs> SystemStatusMessageChanged;

        Task SetClipboard(string text);
        Task<string> SelectFolderAsync(string title, string suggestedFolderLocation);
        Task<string> OpenFileAsync(PlatformFileTypeGroup[] fileTypes);
        Task<string> SaveFileAsync(PlatformFileTypeGroup[] fileTypes);
        IAssetManager Assets();
        void Initialize();

        ILogger Log { get; }
        LogType LogType { get; }
        LogLevel LogLevel { get; }
        /// <summary>
        /// Default levels differ per method: an Error call with no level uses Low, while Info uses
        /// High.
        /// </summary>
        void Error(string message, Exception e = null, LogLevel level = LogLevel.Low);
        void Info(string message, LogLevel level = LogLevel.High);
        void Warn(string message, LogLevel level = LogLevel.Normal);
        void Debug(string message, LogType type = LogType.Debug, LogLevel level = LogLevel.Normal);
        void Status(string message);

        IRepositoryService RepositoryService { get; }
        DeviceManager DeviceManager { get; }
        Navigator Navigator { get; }
        string SystemMessage { get; }

        void RegisterModule(BaseModule module);
        T GetModule<T>() where T : BaseModule;

        bool FileExists(string filename);
        void FileDelete(string filename);
        void FileMove(string from, string to);
        Stream FileOpenWrite(string filename);
        Stream FileOpenRead(string filename);
        string FileReadAllText(string filename);
        void FileWriteAllText(string filename, string contents);
        DateTime FileGetLastWriteTime(string filename);
        DateTime FileGetCreationTime(string filename);
        string[] DirectoryGetFiles(string path);
        string[] DirectoryGetDirectories(string path);
        DirectoryInfo DirectoryCreate(string path);
        void DirectoryDelete(string path, bool recursive = false);
        bool DirectoryExists(string path);
        void OpenFolder(string path);
    }

    public enum LogType
    {
        None = 0,
        Startup = 1 << 0,
        Data = 1 << 1,
        UI = 1 << 2,
        Time = 1 << 3,
        Elapsed = 1 << 4,
        // used by the app
        UTC = 1 << 5,
        Debug = 1 << 6,
        Info = 1 << 7,
        Error = 1 << 8,
        UIOperations = 1 << 9,
        Process = 1 << 10,
        Constructor = 1 << 11,
        /// <summary>
        /// All combines Startup, Data and UI, 1 | 2 | 4 = 7, and Full adds Time and Elapsed, 7 | 8
        /// | 16 = 31; UTC and the flags after it belong to neither.
        /// </summary>
        All = Startup | Data | UI,
        Full = All | Time | Elapsed
    }

    public enum LogLevel
    {
        /// <summary>
        /// Low, Normal and High take 0, 1 and 2 by position. The aliases below reuse these numbers,
        /// so Release equals Low, Info equals Normal and Debug equals High, while Verbose at 3 sits
        /// above High and Silent at -1 below Low.
        /// </summary>
        Low = 0, Normal, High,
        // names the app uses: Silent is always logged, Verbose only at the most detailed level
        Silent = -1, Release = Low, Info = Normal, Debug = High, Verbose = 3
    }

    public delegate void RepositoryServiceLoaded(object sender, EventArgs args);
    public delegate void ModuleLoadedEventHandler(object sender, ModuleLoadedEventArgs args);
    public delegate void ModuleReadyEventHandler(object sender, ModuleReadyEventArgs args);
}
