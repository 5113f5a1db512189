/*
 * Asynchronous access to device configurations, both online and local, and to hosted control
 * profiles: querying, fetching full details or just a header by id, uploading, linking,
 * downloading and deleting. ServiceLoaded is its only event.
 */
using AlvoTro.Models;
using System;
using System.Collections.Generic;
using AlvoTro.Api.DTO;
using System.Threading.Tasks;
using AlvoTro.Api.Models;
using AlvoTro.Api.Queries;

namespace AlvoTro.Platform
{
    public interface IRepositoryService
    {
        //DeviceConfiguration
        event RepositoryServiceLoaded ServiceLoaded;
        Task<List<DeviceConfiguration>> GetOnlineDeviceConfigurationListAsync();
        Task<List<DeviceConfiguration>> GetLocalDeviceConfigurationListAsync();
        Task<DeviceConfiguration> GetDeviceConfigurationDetails(int id);
        Task<String> DownloadDeviceConfiguration(DeviceConfiguration dc);

        //HostedControlProfile
        Task<HostedControlProfile[]> GetAllHostedControlProfilesAsync(HostedControlProfileQuery query);
        Task<ProfileAuthorDTO> GetProfileAuthor();
        Task<HostedControlProfile> GetHostedControlProfileDetailsAsync(int id);
        Task<HostedControlProfile> GetHostedControlProfileHeaderAsync(int id);
        /// <summary>
        /// Upload accepts either a local profile or an already hosted one and returns a header DTO
        /// in both cases.
        /// </summary>
        Task<HostedControlProfileHeaderDTO> UploadControlProfileAsync(LocalControlProfile profile);
        Task<HostedControlProfileHeaderDTO> UploadControlProfileAsync(HostedControlProfile profile);
        Task<String> GetControlProfileLinkAsync(HostedControlProfile hostedControl);
        Task<Boolean> DownloadControlProfileAsync(int profileId);
        /// <summary>
        /// Unlike the other calls, delete wraps its result, exposing IsSuccess and Error alongside
        /// the value.
        /// </summary>
        Task<IHttpResponse<Boolean>> DeleteHostedControlProfile(int profileId);
    }
}
