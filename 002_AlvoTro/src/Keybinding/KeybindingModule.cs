using AlvoTro.Device;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using AlvoTro.Utility;

using SharpDX.DirectInput;

namespace AlvoTro.Keybinding
{
    public class OnProfileLoadedEventArgs
    {
        public Profile? Profile;
        public string? Filename;

        public OnProfileLoadedEventArgs(Profile? profile = null, string? filename = null)
        {
            Profile = profile;
            Filename = filename;
        }
    }

    public class ProfileLoadedEventArgs
    {
        public Profile? Profile;
        public string? Filename;

        public ProfileLoadedEventArgs(Profile? profile = null, string? filename = null)
        {
            Profile = profile;
            Filename = filename;
        }
    }

    /// <summary>
    /// Module that owns the active profile, its manager and its collision checks.
    /// </summary>
    public class KeybindingModule : BaseModule
    {
        private Profile _profile = new Profile();
        private readonly IPlatform _platform;

        private readonly ProfileManager _profileManager;
        public ProfileManager ProfileManager { get { return _profileManager; } }
        
        private readonly RebindCollisionDetector _rebindCollisionDetector;
        public RebindCollisionDetector RebindCollisionDetector { get { return _rebindCollisionDetector; } }

        public Profile Profile
        {
            get { return _profile; }
            // Setting a profile points the manager at it, forwards its events and raises
            // ProfileLoaded.
            set 
            {
                _profile.ProfileRebindComplete -= forwardProfileRebindComplete;
                _profile.ProfileChanged -= forwardProfileChanged;
                _profile = value;
                _profileManager.SetProfile(_profile);
                // The forwarding handlers move from the previous profile to this one, so each event
                // is forwarded once, and only from the current profile.
                _profile.ProfileRebindComplete += forwardProfileRebindComplete;
                _profile.ProfileChanged += forwardProfileChanged;
                ProfileLoaded?.Invoke(this, new ProfileEventArgs(true, Operation.Loaded, _profile.WritePath));
            }
        }

        private void forwardProfileRebindComplete(object sender, ProfileRebindEventArgs args) => ProfileRebindComplete?.Invoke(sender, args);

        private void forwardProfileChanged(object sender, ProfileChangedEventArgs args) => ProfileChanged?.Invoke(sender, args);

        public event ProfileChangedEventHandler? ProfileChanged;
        public event ProfileEventHandler ProfileLoaded;
        public event ProfileEventHandler? ProfileSaved;
        public event ProfileRebindEventHandler? ProfileRebindComplete; 
        public override event ModuleReadyEventHandler ModuleReady;

        public KeybindingModule(IPlatform platform)
        {
            // The manager is created first because the Profile setter used in the loaded handler
            // calls it.
            _profileManager = new ProfileManager(platform, null);
            _platform = platform;
            Profile.ProfileLoaded += (object? sender, ProfileEventArgs args) =>
            {
                if(args.Success)
                {
                    if (sender is Profile profile)
                    {
                        // Assigning Profile raises ProfileLoaded itself, so a successful load
                        // does not raise it again below.
                        Profile = profile;
                        _profileManager.SetProfile(profile);
                        return;
                    }
                }
                ProfileLoaded?.Invoke(sender, args);
            };

            // The detector gets the profile that exists at construction and keeps it when Profile
            // is later replaced. It is made after the handler above, so on a load the manager
            // holds the new profile before the detector reads its action maps.
            _rebindCollisionDetector = new RebindCollisionDetector(_profile, _platform);

            Profile.ProfileSaved += (object? sender, ProfileEventArgs args) =>
            {
                ProfileSaved?.Invoke(sender, args);
            };
        }

        public override void Initialize()
        {
            // Connects the starting profile before the module is marked ready and ModuleReady is
            // raised.
            _profileManager.SetProfile(_profile);
            IsReady = true;
            ModuleReady?.Invoke(this, new ModuleReadyEventArgs(true, "KeybindingModule", this));
        }
    }
}
