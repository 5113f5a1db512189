/*
 * Looks up rebind collisions by gathering every bindable control and the current device context
 * from the platform and handing both to the profile's own search.
 */
using AlvoTro.Device;
using AlvoTro.Helper;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using System.Collections.Generic;

namespace AlvoTro.Keybinding
{
    public class RebindCollisionDetector
    {
        private Profile? _profile;
        private IPlatform _platform;

        public RebindCollisionDetector(Profile profile, IPlatform platform)
        {
            _profile = profile;
            _platform = platform;
        }

        /// <summary>
        /// Searches the profile passed in, not the one stored by the constructor, and returns an
        /// empty list when there is no device context.
        /// </summary>
        public List<RebindUsage> GetCollisions(Profile profile, Rebind rebind)
        {
            var bindableControls = _platform.ControlLookup.GetAllBindableControls();
            var deviceContext = _platform.InputService.DeviceSource.DeviceContext;
            if (deviceContext == null)
            {
                return new List<RebindUsage>();
            }

            return profile.FindRebindCollisions(rebind, bindableControls, deviceContext);
        }
    }
}
