/*
 * Drives the action-mapping workspace: it owns the profile panel and device overview view models,
 * and it loads the keybinding profile once the keybinding module reports ready. LoadProfile first
 * reads the default export XML for the configured game version, falling back to a supported
 * version if needed. On its first call only, it then loads either the auto-load profile from disk
 * or the default profile, on the UI thread. Platform events reopen the device overview when a
 * device loads and reload the defaults when the version setting changes, and a main-view request
 * of "upload" switches the profile panel to its upload tab. The static None instance skips all of
 * this setup.
 */
using Avalonia.Threading;
using AlvoTro;
using AlvoTro.Config;
using AlvoTro.Device;
using AlvoTro.Keybinding;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using ReactiveUI;
using System;
using System.IO;
using System.Linq;
using System.Reactive;

namespace GarviNex.ViewModels
{
    public class BindingWorkspaceViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Set after LoadProfile's first run, so the auto-load or default profile is loaded only
        /// once; later calls only re-read the default export.
        /// </summary>
        bool                          initiated = false;

        /// <summary>
        /// Request string matched in the OnMainViewChanged handler to open the profile panel at tab
        /// index 2.
        /// </summary>
        public const string REQUEST_UPLOAD_LOCAL_PROFILE = "upload";

        ProfilePanelViewModel            profilePanelViewModel;
        DeviceOverviewViewModel          deviceOverviewViewModel;
        bool                             showDeviceOverview = false;
        Profile? _currentProfile;
        /// <summary>
        /// Display name handed to the navigation base class.
        /// </summary>
        const string NAVIGATION_NAME = "Action Mapping";
        public ProfilePanelViewModel ProfilePanel
        {
            get => profilePanelViewModel;
            set => this.RaiseAndSetIfChanged(ref profilePanelViewModel, value);
        }

        public DeviceOverviewViewModel DeviceOverview
        {
            get => deviceOverviewViewModel;
            set => this.RaiseAndSetIfChanged(ref deviceOverviewViewModel, value);
        }

        public bool ShowDeviceOverview
        {
            get => showDeviceOverview;
            set => this.RaiseAndSetIfChanged(ref showDeviceOverview, value);
        }
        public Profile? CurrentProfile
        {
            get => _currentProfile;
            set
            {
                this.RaiseAndSetIfChanged(ref _currentProfile, value);
                // Mirrors the value into the profile panel so both view models show the same
                // profile; RaiseAndSetIfChanged notifies only on a change, but the panel is
                // assigned every time.
                this.ProfilePanel.CurrentProfile = value;
            }
        }

        /// <summary>
        /// Each read of this property builds a new command; running it only ever sets
        /// ShowDeviceOverview to true and never hides the overview.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleDeviceOverviewCommand { 
            get { 
                return ReactiveCommand.Create(() => { 
                    ShowDeviceOverview = true;
                });
            }
        }

        public BindingWorkspaceViewModel (IPlatform platform) : base(platform, NAVIGATION_NAME)
        {
            // The None placeholder has no platform, so it builds no panels and subscribes to nothing.
            if (platform == null) return;
            profilePanelViewModel   = new ProfilePanelViewModel(platform);
            deviceOverviewViewModel = new DeviceOverviewViewModel(platform);

            // Navigation handler: asks the main view model to switch to the view named after this
            // type.
            _navClick = () =>
            {
                MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(BindingWorkspaceViewModel)));
            };

            // A device loaded anywhere through MainDevice brings the overview panel back into
            // view.
            MainDevice.DeviceLoaded += (sender, args) =>
            {
                ShowDeviceOverview = true;
            };

            platform.ConfigSettingUpdated += (sender, args) =>
            {
                // Reacts only to changes of the game version setting; the version is used as
                // stored, without the fallback lookup that LoadProfile applies.
                if (args.Setting == nameof(_config.Settings.StarCitizenVersion))
                {
                    // Load
                    string version = _config.Settings.StarCitizenVersion;
                    using (Stream defaultExport = UIHelper.GetStream($"Assets/{version}/default-export.xml") )
                    {
                        // Reads the new version's default export, then loads the default profile
                        // from it.
                        Profile.ReadDefault(defaultExport);
                        Profile.LoadDefault();
                        NotifyUser.Success("Switched version and loaded default profile");
                    } 
                }
            };

            platform.ModuleReady += (sender, args) =>
            {
                // Only the keybinding module's readiness triggers profile loading; other modules
                // are ignored.
                if (args.Module is KeybindingModule)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        // Render the overall view before loading the profile. It might take a while depending on the
                        // size of the profile and this is done on the worker thread, meaning the UI might lock
                        _platform.Status("Loading profile");
                        LoadProfile();
                    }, DispatcherPriority.Background);
                }
            };
            // Opening this workspace with the upload request selects the profile panel's third tab
            // (index 2); other requests leave the tab as it is.
            MainViewModel.Instance.OnMainViewChanged += async (sender, args) =>
            {
                if (args.Request == REQUEST_UPLOAD_LOCAL_PROFILE)
                {
                    this.profilePanelViewModel.TabIndex = 2;
                }
            };

        }


        /// <summary>
        /// Works in two phases. With a UI, it resolves a supported game version and reads that
        /// version's default export; then, on the first call only, it loads a starting profile.
        /// Errors reading the asset are reported through the platform and do not stop the second
        /// phase.
        /// </summary>
        public void LoadProfile()
        {

            if (_platform.IsUI)
            {
                string version = _config.Settings.StarCitizenVersion;
                // ! IMPORTANT ! File is required to be present
                if (!Config.SCVersions.Contains(version))
                {
                    string? nextVersion = Config.FindNextVersion(version);
                    if (nextVersion != null) {
                        _platform.Warn($"Configured to load version {version} of Star Citizen. Oldest supported version is {nextVersion} which will be used now. You should change the setting.");
                        version = nextVersion;
                    } else
                    {
                        _platform.Warn($"Configured to load version {version} of Star Citizen. Using {Config.SCVersions.Last()} instead.");
                        version = Config.SCVersions.Last();
                    }
                }
                string filename = $"Assets/{version}/default-export.xml";
                try
                {

                    using (Stream? xmlAsset = _platform.Assets().GetAssetStream(filename))
                    {
                        // A null stream is skipped without any message.
                        if (xmlAsset != null)
                        {
                            Profile.ReadDefault(xmlAsset);
                        }
                    }
                } catch (FileNotFoundException)
                {
                    _platform.Error($"Asset '{filename}' was not found");
                } catch (Exception ex)
                {
                    _platform.Error($"Exception occured trying to locate asset '{filename}'",ex);  
                }
            }


            if (!initiated)
            {
                // Auto-load applies only when the setting names a file that exists; otherwise the
                // default profile is loaded.
                if (!string.IsNullOrEmpty(_config.Settings.AutoLoadProfile) && File.Exists(_config.Settings.AutoLoadProfile))
                {
                    try
                    {
                        // Load previous profile
                        _platform.Status($"Loading profile: {Path.GetFileName(_config.Settings.AutoLoadProfile)}");

                        // LoadProfileXml reports its own errors and returns false; the default
                        // profile is loaded instead.
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            if (!LoadProfileXml(_config.Settings.AutoLoadProfile))
                                Profile.LoadDefault();
                        }, DispatcherPriority.Background);

                    }
                    catch (Exception ex)
                    {
                        // Any exception reaching this catch is logged with the file name, and the
                        // default profile is then loaded directly, outside the UI-thread dispatch.
                        _platform.Error($"Unable to load {Path.GetFileName(_config.Settings.AutoLoadProfile)}", ex);
                        // Load default
                        Profile.LoadDefault();
                    }
                }
                else
                {
                    _platform.Status($"Loading new profile");

                    // Load default
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        Profile.LoadDefault();
                    }, DispatcherPriority.Background);

                }
                // Set even when loading failed, so a later call never retries the auto-load
                // profile.
                initiated = true;
            }
        }

        /// <summary>
        /// Placeholder instance built with a null platform; the base constructor receives null, and
        /// it holds no panels.
        /// </summary>
        public static readonly BindingWorkspaceViewModel None = new BindingWorkspaceViewModel(null!);

        /// <summary>
        /// Reads the profile at path into Profile and returns true; every caught failure is
        /// reported and returns false. A missing file raises a UI error dialog, an invalid layout
        /// logs an error naming the file, and any other exception is logged with its details.
        /// </summary>
        public bool LoadProfileXml(string path)
        {
            _platform.Debug($"Loading profile at {path}");
            try
            {
                Profile.Read(path);

                _platform.Info("Successfully loaded profile " + Path.GetFileName(path));
                NotifyUser.Success($"Loaded {Path.GetFileName(path)}");

                return true;
            }
            catch (FileNotFoundException fex)
            {
                _platform.Debug("The file at " + Path.GetFileName(path) + " was not found, please try again");

                UIHelper.Error("The file was not found, please try again", "");
            }
            catch (AlvoTro.Errors.InvalidStarCitizenLayout)
            {
                _platform.Error($"Cannot read profile: {Path.GetFileName(path)} has invalid XML");
            }
            catch (Exception ex)
            {
                _platform.Debug("Failed to load profile " + Path.GetFileName(path));

                _platform.Error("Unhandled issue", ex);
            }
            return false;
        }

        /// <summary>
        /// Each activation resets the profile panel to its first tab.
        /// </summary>
        public override void Activated()
        {
            this.ProfilePanel.TabIndex = 0;
        }

        public override void Leave()
        {
        }

        /// <summary>
        /// Sends the same view-change request as the _navClick handler set in the constructor.
        /// </summary>
        private void NavClicked()
        {

            MainViewModel.RequestView(this, new RequestViewChangeArgs(nameof(BindingWorkspaceViewModel)));
        }
    }
}
