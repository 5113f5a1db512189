/*
 * Implements IPlatform for the desktop app as one shared instance. Initialize runs start-up in a
 * fixed order: config, labels, devices, registered modules, then the Initialized event, and
 * announces each stage through Status. Its events and device registration go through onUI, which
 * runs them on the Avalonia UI thread and waits for them, so handlers run on that thread and the
 * stages keep their order. Only modules registered before Initialize are started by it. Until
 * SetMainWindow has given a window, the pickers return null and the clipboard is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Navigation;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using GarviNex.Repository;
using GarviNex.ViewModels;
using GarviNex.Views;

namespace GarviNex.Platform;

/// <summary>
/// The desktop host of the library: config and labels, devices, modules, logging to a file in the
/// user folder, file access, and the main window's pickers and clipboard.
/// </summary>
public class AvaloniaPlatform : IPlatform
{
    /// <summary>
    /// Created on first use of the class; at that point the constructor creates the user folder and
    /// the logger, before any config is read.
    /// </summary>
    public static AvaloniaPlatform Instance { get; } = new AvaloniaPlatform();

    /// <summary>
    /// Set by SetMainWindow; while it is null, every picker returns null and SetClipboard does
    /// nothing.
    /// </summary>
    private MainWindow? mainWindow;
    /// <summary>
    /// Filled by RegisterModule in call order; Initialize starts the modules in that order, and
    /// GetModule returns the first one of a type.
    /// </summary>
    private readonly List<BaseModule> modules = new();
    private readonly IAssetManager assets = new AvaloniaAssetManager();

    public bool IsUI => true;
    /// <summary>
    /// Not loaded until Initialize has read config.xml, so MainViewModel.Ready stays false.
    /// </summary>
    public Config Config { get; private set; } = new Config();

    public event ConfigLoadedEventHandler? ConfigLoaded;
    public event LanguageEventHandler? LanguageLoaded;
    public event ConfigSettingUpdatedEventHandler? ConfigSettingUpdated;
    public event EventHandler? OnApplicationExit;
    public event ModuleLoadedEventHandler? ModuleRegistered;
    public event ModuleReadyEventHandler? ModuleReady;
    public event EventHandler? Initialized;
    public event Action<object, SystemStatusMessageChangedEventArgs>? SystemStatusMessageChanged;

    public ILogger Log { get; }
    public LogType LogType => LogType.Full | LogType.Debug | LogType.Info | LogType.Error | LogType.UIOperations | LogType.Process | LogType.Constructor;
    public LogLevel LogLevel => LogLevel.Debug;

    public IRepositoryService RepositoryService { get; }
    public DeviceManager DeviceManager { get; } = new DeviceManager();
    public Navigator Navigator { get; } = new Navigator();
    public string SystemMessage { get; private set; } = "";

    private AvaloniaPlatform()
    {
        // Config is still the default instance here, so its UserFolder is used; the folder is
        // created first so that the log file can be written into it.
        DirectoryCreate(Config.UserFolder);
        Log = new AvaloniaLogger(this, Path.Join(Config.UserFolder, "garvinex.log"));
        RepositoryService = new AvaloniaRepositoryService(Log, this);
    }

    public void SetMainWindow(MainWindow window)
    {
        mainWindow = window;
    }

    public void RaiseApplicationExit()
    {
        OnApplicationExit?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The start-up sequence; runs on a thread-pool thread, so events reach their handlers on the
    /// UI thread.
    /// </summary>
    public void Initialize()
    {
        try
        {
            // Set before any other stage so that Profile code can reach the platform during the
            // later stages.
            Profile.Platform = this;

            Status("Loading configuration");
            string configFile = Path.Join(Config.UserFolder, "config.xml");
            // A missing config.xml, or a LoadFile that returns null, falls back to the default
            // configuration.
            Config = (FileExists(configFile) ? Config.LoadFile(configFile) : null) ?? Config.LoadDefault();
            // Subscribed only after Config has been replaced, because a handler on the earlier
            // instance would never see changes to the loaded settings; each change is raised again
            // on the UI thread.
            Config.Settings.ConfigSettingUpdated += (sender, args) => onUI(() => ConfigSettingUpdated?.Invoke(sender, args));
            onUI(() => ConfigLoaded?.Invoke(this, new ConfigLoadedEventArgs(true)));

            Status("Loading labels");
            string language = Config.Settings.Language;
            // Labels are looked up by language name, so the language french looks for
            // Assets/labels/french.xml, and english is tried when that file is missing.
            Stream? labels = openAsset($"Assets/labels/{language}.xml");
            if (labels == null && language != "english")
            {
                Status($"No labels for language {language}, using english");
                labels = openAsset("Assets/labels/english.xml");
            }
            if (labels == null)
            {
                Status("The english labels are missing");
            }
            else
            {
                // The stream is disposed as soon as the labels have been loaded.
                using (labels)
                    Config.LoadLanguageFromStream(labels);
            }
            // The flag tells handlers whether any labels file was found; when none was, start-up
            // still goes on.
            onUI(() => LanguageLoaded?.Invoke(this, new LanguageLoadedEventArgs(labels != null, Config.LocalizationService)));

            Status("Detecting devices");
            onUI(() =>
            {
                // The keyboard and mouse are registered up front with both the detector and the
                // device manager.
                foreach (IDevice device in new IDevice[] { new AvaloniaKeyboard(), new AvaloniaMouse() })
                {
                    DeviceDetector.RegisterDevice(device);
                    DeviceManager.RegisterDevice(device);
                }
            });
            // Found and lost devices (joysticks, gamepads) join and leave the registry that binding listens to.
            DeviceDetector.DeviceDetected += (sender, args) => onUI(() =>
            {
                try
                {
                    if (args.IsPresent)
                        DeviceManager.RegisterDevice(args.Device);
                    else
                        DeviceManager.UnregisterDevice(args.Device);
                }
                catch (DeviceInstanceRegisterException e)
                {
                    // A device that fails to register is logged and skipped; the handler stays
                    // attached for later devices.
                    Error("Cannot register " + args.Device.Name, e);
                }
            });
            // Started only after the handler above is attached, so devices reported as soon as
            // detection starts are not lost.
            DeviceDetector.Start();

            Status("Starting modules");
            // A copy is enumerated, so a module that registers another module during its
            // Initialize does not break the loop; such a late module is not initialized here.
            foreach (BaseModule module in modules.ToList())
            {
                module.Initialize();
            }

            Status("Ready");
            onUI(() => Initialized?.Invoke(this, EventArgs.Empty));
            // Called directly on the start-up thread once Initialized has been handled, and
            // skipped when no MainViewModel exists yet.
            MainViewModel.Instance?.Initialize();
        }
        catch (Exception e)
        {
            // Any failure ends start-up at its stage: the later stages do not run, Initialized is
            // never raised, and the message is shown as the status.
            Error("Start-up failed", e);
            Status("Start-up failed: " + e.Message);
        }
    }

    private static void onUI(System.Action action)
    {
        // Invoke blocks until the action has run on the UI thread, or runs it at once when the
        // caller is already there, so each stage's handlers finish before the next stage starts.
        Dispatcher.UIThread.Invoke(action);
    }

    private static Stream? openAsset(string path)
    {
        // Assets are looked up in the GarviNex.Shared assembly; a missing one gives null instead
        // of an exception.
        var uri = new Uri("avares://GarviNex.Shared/" + path);
        return AssetLoader.Exists(uri) ? AssetLoader.Open(uri) : null;
    }

    public IAssetManager Assets() => assets;

    public void RegisterModule(BaseModule module)
    {
        modules.Add(module);
        // ModuleReady is passed on through the UI thread, whereas ModuleRegistered is raised right
        // away on the caller's thread.
        module.ModuleReady += (sender, args) => onUI(() => ModuleReady?.Invoke(sender, args));
        ModuleRegistered?.Invoke(this, new ModuleLoadedEventArgs(module.GetType().Name));
    }

    /// <summary>
    /// Gives null when no module of that type has been registered.
    /// </summary>
    public T GetModule<T>() where T : BaseModule => modules.OfType<T>().FirstOrDefault()!;

    public void Error(string message, Exception? e = null, LogLevel level = LogLevel.Low) => Log.Error(message, e, level);
    public void Info(string message, LogLevel level = LogLevel.High) => Log.Info(message, level);
    public void Warn(string message, LogLevel level = LogLevel.Normal) => Log.Warn(message, level);
    public void Debug(string message, LogType type = LogType.Debug, LogLevel level = LogLevel.Normal) => Log.Debug(message, type, level);

    public void Status(string message)
    {
        // The message is stored, logged at Info's default High level, then sent to listeners on
        // the UI thread.
        SystemMessage = message;
        Info(message);
        onUI(() => SystemStatusMessageChanged?.Invoke(this, new SystemStatusMessageChangedEventArgs(message)));
    }

    public async Task SetClipboard(string text)
    {
        if (mainWindow?.Clipboard != null)
            await mainWindow.Clipboard.SetTextAsync(text);
    }

    public async Task<string> SelectFolderAsync(string title, string suggestedFolderLocation)
    {
        // Returns null without a window, when the picker is cancelled, or when the chosen folder
        // has no local path; an empty suggestion leaves the start location to the picker.
        if (mainWindow == null) return null!;
        var storage = mainWindow.StorageProvider;
        var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            SuggestedStartLocation = string.IsNullOrEmpty(suggestedFolderLocation) ? null : await storage.TryGetFolderFromPathAsync(suggestedFolderLocation),
        });
        return folders.Count > 0 ? folders[0].TryGetLocalPath()! : null!;
    }

    public async Task<string> OpenFileAsync(PlatformFileTypeGroup[] fileTypes)
    {
        if (mainWindow == null) return null!;
        var files = await mainWindow.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            FileTypeFilter = toPickerTypes(fileTypes),
        });
        return files.Count > 0 ? files[0].TryGetLocalPath()! : null!;
    }

    public async Task<string> SaveFileAsync(PlatformFileTypeGroup[] fileTypes)
    {
        if (mainWindow == null) return null!;
        // The default extension is the first extension of the first group, so a first group
        // listing xml first gives xml; it is null when there is no group or the first group has no
        // types.
        var file = await mainWindow.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            FileTypeChoices = toPickerTypes(fileTypes),
            DefaultExtension = fileTypes.FirstOrDefault()?.FileTypes.FirstOrDefault()?.Extension,
        });
        // Null when the dialog is cancelled or the file has no local path.
        return file?.TryGetLocalPath()!;
    }

    private static List<FilePickerFileType> toPickerTypes(PlatformFileTypeGroup[] fileTypes)
    {
        // Each group becomes one picker filter; the extension xml becomes the pattern *.xml, and
        // the MIME types are listed alongside.
        return fileTypes.Select(group => new FilePickerFileType(group.Title)
        {
            Patterns = group.FileTypes.Select(type => "*." + type.Extension).ToList(),
            MimeTypes = group.FileTypes.Select(type => type.MimeType).ToList(),
        }).ToList();
    }

    /// <summary>
    /// These forward straight to File and Directory with no extra checks, so System.IO exceptions
    /// reach the caller.
    /// </summary>
    public bool FileExists(string filename) => File.Exists(filename);
    public void FileDelete(string filename) => File.Delete(filename);
    public void FileMove(string from, string to) => File.Move(from, to);
    public Stream FileOpenWrite(string filename) => File.OpenWrite(filename);
    public Stream FileOpenRead(string filename) => File.OpenRead(filename);
    public string FileReadAllText(string filename) => File.ReadAllText(filename);
    public void FileWriteAllText(string filename, string contents) => File.WriteAllText(filename, contents);
    public DateTime FileGetLastWriteTime(string filename) => File.GetLastWriteTime(filename);
    public DateTime FileGetCreationTime(string filename) => File.GetCreationTime(filename);
    public string[] DirectoryGetFiles(string path) => Directory.GetFiles(path);
    public string[] DirectoryGetDirectories(string path) => Directory.GetDirectories(path);
    public DirectoryInfo DirectoryCreate(string path) => Directory.CreateDirectory(path);
    public void DirectoryDelete(string path, bool recursive = false) => Directory.Delete(path, recursive);
    public bool DirectoryExists(string path) => Directory.Exists(path);

    /// <summary>
    /// Opens the file manager at the folder, or at the folder holding the file.
    /// </summary>
    public void OpenFolder(string path)
    {
        // Any path that is not an existing folder is treated as a file and its parent is opened,
        // so /a/b/profile.xml opens /a/b.
        UIHelper.OpenBrowser(Directory.Exists(path) ? path : Path.GetDirectoryName(path)!);
    }
}
