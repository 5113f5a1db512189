/*
 * Declares asynchronous operations for listing device configurations from online and local
 * sources, fetching details by id, downloading one, and reading hosted control profiles.
 */
using AlvoTro.Api.Models;
using AlvoTro.Models;

public interface IRepositoryService
{
    Task<List<DeviceConfiguration>> GetOnlineDeviceConfigurationListAsync();
    Task<List<DeviceConfiguration>> GetLocalDeviceConfigurationListAsync();
    /// <summary>
    /// The nullable result lets implementations return null for an id, so callers must check before
    /// use.
    /// </summary>
    Task<DeviceConfiguration?> GetDeviceConfigurationDetails(int id);
    Task<string> DownloadDeviceConfiguration(DeviceConfiguration dc);

    // HCP
    Task<HostedControlProfile[]?> GetAllHostedControlProfilesAsync();
    Task<HostedControlProfile?> GetHostedControlProfileDetailsAsync(int id);
}
