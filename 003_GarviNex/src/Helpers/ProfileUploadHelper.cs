using AlvoTro.Api.Models;
using AlvoTro.Models;
using AlvoTro.Platform;

namespace GarviNex.Helpers;

public static class ProfileUploadHelper
{
    /// <summary>
    /// Copies name, description, game version and online id of a local profile into a new hosted
    /// profile; the author is left empty for the upload to fill in.
    /// </summary>
    public static HostedControlProfile LocalToHostedProfile(IPlatform platform, LocalControlProfile localProfile)
    {
        return new HostedControlProfile
        {
            HostedControlProfileId = localProfile.HostedControlProfileId,
            ProfileName = localProfile.ProfileName,
            Description = localProfile.Description,
            SCVersion = localProfile.SCVersion,
            // The author name of the settings; an empty one is asked from the server.
            Author = new ProfileAuthor { Name = platform.Config.Settings.Username },
        };
    }
}
