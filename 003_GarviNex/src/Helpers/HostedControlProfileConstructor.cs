using System;
using AlvoTro.Api.Models;
using AlvoTro.Platform;
using GarviNex.ViewModels;

namespace GarviNex.Helpers;

public class HostedControlProfileConstructorException : Exception
{
    public HostedControlProfileConstructorException(string message) : base(message)
    {
    }
}

public static class HostedControlProfileConstructor
{
    /// <summary>
    /// Builds the upload model from the Properties page and the profile file on disk.
    /// </summary>
    public static HostedControlProfile Construct(IPlatform platform, ProfileSettingsViewModel vm)
    {
        if (vm.CurrentProfile == null || string.IsNullOrEmpty(vm.CurrentProfile.WritePath))
            throw new HostedControlProfileConstructorException("The profile has not been saved to a file yet");
        if (!platform.FileExists(vm.CurrentProfile.WritePath))
            throw new HostedControlProfileConstructorException("Cannot find the profile file " + vm.CurrentProfile.WritePath);

        return new HostedControlProfile
        {
            HostedControlProfileId = vm.ProfileId,
            ProfileName = vm.ProfileName,
            Description = vm.ProfileDescription,
            Revision = vm.ProfileRevision,
            SCVersion = vm.StarCitizenVersion,
            Visibility = vm.Visibility,
            XML = platform.FileReadAllText(vm.CurrentProfile.WritePath),
            // The author name of the settings; an empty one is asked from the server.
            Author = new ProfileAuthor { Name = platform.Config.Settings.Username },
        };
    }
}
