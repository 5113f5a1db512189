/*
 * Talks to a remote repository over HTTP for device configurations and hosted control profiles,
 * and stores downloaded items under local folders through the platform abstraction. The
 * constructor builds a client with an empty client id. Every ConfigLoaded event replaces that
 * client with one carrying the configured ClientId and then raises ServiceLoaded. Request methods
 * read _client at call time, so they use whichever client is current. Server DTOs are turned into
 * app models by their static converters. Profile uploads write the returned hub id back into the
 * local XML file, and profile downloads stamp that id into files that lack one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using GarviNex.Helpers;
using AlvoTro;
using AlvoTro.Api.DTO;
using AlvoTro.Api.Models;
using AlvoTro.Api.Queries;
using AlvoTro.Device;
using AlvoTro.Models;
using AlvoTro.Platform;
using AlvoTro.SCXML;
using GarviNex.Platform;
using GarviNex.ViewModels;

namespace GarviNex.Repository
{
    public class AvaloniaRepositoryService: IRepositoryService
    {
        /// <summary>
        /// Replaced on each ConfigLoaded, so no reference to a particular client instance should be
        /// cached elsewhere in this class.
        /// </summary>
        private IHttpClient _client;
        private IPlatform _platform;
        private ILogger _logger;

        /// <summary>
        /// Relative endpoint paths passed to _client, which is built with the configured
        /// RepositoryAddress; other calls build their paths inline.
        /// </summary>
        private const string ENDPOINT_ALL_DEVICES = "Device/all";
        private const string ENDPOINT_SAVE_HOSTEDCONTROLPROFILE = "ControlProfile/save";
        private const string ENDPOINT_LINK_HOSTEDCONTROLPROFILE = "ControlProfile/link";
        private const string ENDPOINT_DELETE_HOSTEDCONTROLPROFILE = "ControlProfile/remove";
        private const string ENDPOINT_GET_AUTHOR = "ControlProfile/author";

        
        #region Events

        /// <summary>
        /// Raised from the ConfigLoaded handler only after _client has been rebuilt, so subscribers
        /// see the client with the configured ClientId.
        /// </summary>
        public event RepositoryServiceLoaded? ServiceLoaded;

        #endregion

        #region Constructors

        /// <summary>
        /// Config.Settings must already be populated here, because the initial client is built from
        /// RepositoryAddress before any ConfigLoaded event.
        /// </summary>
        public AvaloniaRepositoryService(ILogger logger, IPlatform platform)
        {
            _platform = platform;
            _logger = logger;
            _client = new AvaloniaHttpClient(_logger, new Uri(_platform.Config.Settings.RepositoryAddress), Guid.Empty);
            // The handler stays attached for the service's lifetime, so every config reload
            // rebuilds the client and raises ServiceLoaded again.
            _platform.ConfigLoaded += (o, args) =>
            {
                _client = new AvaloniaHttpClient(_logger, new Uri(_platform.Config.Settings.RepositoryAddress), _platform.Config.Settings.ClientId);
                ServiceLoaded?.Invoke(this, EventArgs.Empty);
            };
        }

        #endregion

        /// <summary>
        /// A null reply from the client becomes an empty list, unlike
        /// GetAllHostedControlProfilesAsync, which passes null through.
        /// </summary>
        public async Task<List<DeviceConfiguration>> GetOnlineDeviceConfigurationListAsync()
        {
            var dc = await _client.Get<List<DeviceConfigurationHeaderDTO>>(ENDPOINT_ALL_DEVICES);
            if (dc == null) return new List<DeviceConfiguration>();
            var result = new List<DeviceConfiguration>();
            foreach (var d in dc)
            {
                result.Add(DeviceConfigurationHeaderDTO.ToDeviceConfiguration(d));
            }

            return result;
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task.
        /// </summary>
        public async Task<List<DeviceConfiguration>> GetLocalDeviceConfigurationListAsync()
        {
            var result = new List<DeviceConfiguration>();
            // With no user folder, or no pack downloaded yet, there is nothing to scan, so the result
            // is empty.
            if (_platform.Config.UserFolder == null) return result;
            var dcFolder = Path.Combine(_platform.Config.UserFolder, "devices");
            if (!_platform.DirectoryExists(dcFolder)) return result;
            var dcs = _platform.DirectoryGetDirectories(dcFolder);
            foreach (var dir in dcs)
            {
                var files = _platform.DirectoryGetFiles(Path.Combine(dcFolder, dir));
                foreach (var file in files)
                {
                    // Only .xml files in each pack folder are read. Each becomes a configuration
                    // named after its first product.
                    if (file.EndsWith(".xml"))
                    {
                        // Each matching file is parsed into a DeviceImage, whose first product and
                        // product list fill a header DTO that is then mapped like the online
                        // entries.
                        var image = DeviceImage.FromFile(Path.Combine(dcFolder, dir, file));
                        result.Add(DeviceConfigurationHeaderDTO.ToDeviceConfiguration(new DeviceConfigurationHeaderDTO { ConfigurationName = image.FirstProduct, Products = image.Products }));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// For id 7 the request path is "Device/7/details"; a null reply yields null rather than an
        /// exception.
        /// </summary>
        public async Task<DeviceConfiguration?> GetDeviceConfigurationDetails(int id)
        {
            var model = await _client.Get<DeviceConfigurationDetailsDTO>($"Device/{id}/details");
            if (model == null) return null;
            return DeviceConfigurationDetailsDTO.ToDeviceConfiguration(model);
        }

        /// <summary>
        /// Returns the folder the pack was extracted into, or null if the download gave no file,
        /// there is no user folder, or any step threw.
        /// </summary>
        public async Task<string?> DownloadDeviceConfiguration(DeviceConfiguration dc)
        {
            var endpoint = $"Device/{dc.DeviceConfigurationId}/zip";
            try
            {
                var tempFile = await _client.Download(endpoint);
                if (tempFile != null && _platform.Config.UserFolder != null)
                {
                    // The folder is named after the zip file without its extension, so a ZipPath
                    // of "packs/foo.zip" extracts into <UserFolder>/devices/foo.
                    var targetFolder = Path.Combine(_platform.Config.UserFolder, "devices",
                        Path.GetFileNameWithoutExtension(dc.ZipPath));
                    // An existing folder is removed recursively first; ZipFile.ExtractToDirectory
                    // without the overwrite flag throws when a target file already exists, and the
                    // old pack's leftover files would otherwise mix with the new ones.
                    if (_platform.DirectoryExists(targetFolder))
                        _platform.DirectoryDelete(targetFolder, true);
                    _platform.DirectoryCreate(targetFolder);
                    ZipFile.ExtractToDirectory(tempFile, targetFolder);
                    return targetFolder;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        #region Repository management

                /**
         * Return all published hosted control profiles filtered by the criteria provided in HostedControlProfileQuery
         * This function will not return configuration details for all profiles as the resulting dataset is too large.
         * Individual control profile details can be loaded asynchronously using GetHostedControlProfileDetailsAsync 
         *
         */
        public async Task<HostedControlProfile[]?> GetAllHostedControlProfilesAsync(HostedControlProfileQuery? query = null)
        {
            // The query is appended through string concatenation, so its ToString supplies the
            // path segment; a null query concatenates as empty, giving "ControlProfile/search/".
            var endPoint = "ControlProfile/search/" + query;
            var model = await _client.Get<List<HostedControlProfileHeaderDTO>>(endPoint);
            // A failed request gives null, so the page can tell it from an empty result.
            if (model == null) return null;
            var result = new List<HostedControlProfile>();
            foreach (var m in model)
            {
                result.Add(HostedControlProfileHeaderDTO.ToHostedControlProfile(m));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Fetches only the header DTO, which maps to a profile without the XML body that
        /// GetHostedControlProfileDetailsAsync returns.
        /// </summary>
        public async Task<HostedControlProfile?> GetHostedControlProfileHeaderAsync(int id)
        {
            var endPoint = $"ControlProfile/header/{id}";
            var model = await _client.Get<HostedControlProfileHeaderDTO>(endPoint);
            if (model == null) return null;
            return HostedControlProfileHeaderDTO.ToHostedControlProfile(model);
        }
        public async Task<HostedControlProfile?> GetHostedControlProfileDetailsAsync(int id)
        {
            var endPoint = $"ControlProfile/get/{id}";
            var model = await _client.Get<HostedControlProfileDTO>(endPoint);
            if (model == null) return null;
            return HostedControlProfileDTO.ToHostedControlProfile(model);
        }

        /// <summary>
        /// The local profile is converted first, then its file is checked; each failure throws
        /// HostedControlProfileValidationException before any network call.
        /// </summary>
        public async Task<HostedControlProfileHeaderDTO?> UploadControlProfileAsync(LocalControlProfile localProfile)
        {
            var model = ProfileUploadHelper.LocalToHostedProfile(_platform, localProfile);

            if (string.IsNullOrEmpty(localProfile.FileName))
                throw new HostedControlProfileValidationException("Missing profile file path");
            if (!_platform.FileExists(localProfile.FileName))
                throw new HostedControlProfileValidationException("Cannot load profile " + localProfile.FileName);
            var xml = _platform.FileReadAllText(localProfile.FileName);
            if (string.IsNullOrEmpty(xml))
                throw new HostedControlProfileValidationException("Cannot upload empty profile");
            // Forcing Draft makes the overload skip its description check.
            model.Visibility = HostedControlProfileVisibility.Draft;
            model.XML = xml;
            var result = await UploadControlProfileAsync(model);
            // Write-back happens only when the server returned a nonzero id and the local profile
            // has a loaded Profile model; failures from the overload come back as a DTO whose
            // Description holds the error.
            if (result is { HostedControlProfileId: not 0 } && localProfile.Profile is not null)
            {
                localProfile.Profile.QUAREBEXId = result.HostedControlProfileId;
                // QUAREBEXId is set on the model and then copied into the document attribute before
                // writing, so the saved XML carries the hub id.
                AlvoTro.SCXML.Profile.SetQUAREBEXIdAttribute(localProfile.Profile);
                AlvoTro.SCXML.Profile.Write(localProfile.Profile.GetDoc(), localProfile.FileName);                
            }

            return result;
        }
        /// <summary>
        /// Checks run in order: name, then description unless the profile is Draft, then author.
        /// </summary>
        public async Task<HostedControlProfileHeaderDTO?> UploadControlProfileAsync(HostedControlProfile profile)
        {
            if (string.IsNullOrEmpty(profile.ProfileName))
                throw new HostedControlProfileValidationException("Missing profile name");
            if (profile.Visibility != HostedControlProfileVisibility.Draft && string.IsNullOrEmpty(profile.Description))
                throw new HostedControlProfileValidationException("Missing description");

            // With no author name, the author record is fetched from the server and copied in
            // along with the current client's ClientId; a null reply throws.
            if (string.IsNullOrEmpty(profile.Author.Name))
            {
                var author = await GetProfileAuthor();
                if (author != null)
                {
                    profile.Author.ClientId = _client.ClientId;
                    profile.Author.ProfileAuthorId = author.ProfileAuthorId;
                    profile.Author.Name = author.Name;
                }
                else throw new HostedControlProfileValidationException("Missing author name. Has username been set in settings?");
            }
            else if (string.IsNullOrEmpty(profile.XML))
                throw new HostedControlProfileValidationException("Cannot upload empty profile");

            var model = HostedControlProfileDTO.FromHostedControlProfile(profile);
            HostedControlProfileHeaderDTO? response;
            // Exceptions and null replies are both turned into a header DTO whose Description
            // carries the message, e.g. "Upload error " plus the exception text. Callers therefore
            // get a non-null result and must inspect it to tell success from failure.
            try
            {
                response = await _client.PostAsync<HostedControlProfileDTO, HostedControlProfileHeaderDTO>(
                    ENDPOINT_SAVE_HOSTEDCONTROLPROFILE, model);
            }
            catch (Exception e)
            {
                response = new HostedControlProfileHeaderDTO()
                {
                    Description = "Upload error " + e.Message
                };
            }

            if (response == null)
            {
                response = new HostedControlProfileHeaderDTO()
                {
                    Description = "Failed to upload profile"
                };
            }
            return response;
        }

        public async Task<string?> GetControlProfileLinkAsync (HostedControlProfile hostedControl)
        {
            // Returns null unless the visibility is one of the six listed and the profile has a
            // hub id; for id 42 the request is "ControlProfile/link/42".
            if (!(hostedControl.Visibility == HostedControlProfileVisibility.Confirmed
                  || hostedControl.Visibility == HostedControlProfileVisibility.Preview
                  || hostedControl.Visibility == HostedControlProfileVisibility.Featured
                  || hostedControl.Visibility == HostedControlProfileVisibility.LinkOnly
                  || hostedControl.Visibility == HostedControlProfileVisibility.Public
                  || hostedControl.Visibility == HostedControlProfileVisibility.Draft)
                || hostedControl.HostedControlProfileId == 0) return null;
            return await _client.Get<string?>($"{ENDPOINT_LINK_HOSTEDCONTROLPROFILE}/{hostedControl.HostedControlProfileId}");
        }

        /// <summary>
        /// The request goes through the current _client, so before ConfigLoaded it is sent by the
        /// client built with Guid.Empty.
        /// </summary>
        public async Task<ProfileAuthorDTO?> GetProfileAuthor()
        {
            var result = await _client.Get<ProfileAuthorDTO>("ControlProfile/author/");
            return result;
        }

        public async Task<bool> DownloadControlProfileAsync(int profileId)
        {
            // Goes through the platform's RepositoryService rather than this instance, so details
            // come from whichever service the platform exposes.
            var model = await _platform.RepositoryService.GetHostedControlProfileDetailsAsync(profileId);
            if (model == null)
            {
                throw new Exception("Unable to download selected profile.");
            }

            // There is one folder per hub id, so id 42 ends up under
            // <StarCitizenFolder>/GarviNex/downloads/42. Settings must be loaded, as the `!`
            // asserts.
            var folder = Path.Join(_platform.Config.Settings!.StarCitizenFolder, "GarviNex", "downloads",
                model.HostedControlProfileId.ToString());
            // The existence check is repeated after creation so that a failed DirectoryCreate
            // surfaces as an exception naming the folder.
            if (!_platform.DirectoryExists(folder))
                _platform.DirectoryCreate(folder);
            if (!_platform.DirectoryExists(folder))
                throw new Exception("Unable to save profile to '" + folder + "'");
            // The file name joins profile name and author, e.g. "Flight" by "Pilot" gives "Flight
            // by Pilot.xml" before FilenameHelper.GetValidFilename is applied.
            var fileName = FilenameHelper.GetValidFilename(model.ProfileName + " by " + model.Author.Name + ".xml");
            var filePath = Path.Join(folder, fileName);

            Path.GetTempFileName();

            try
            {
                // The XML string is encoded as UTF-8 into a memory stream so the SCXML loader can
                // parse it.
                var profile =
                    AlvoTro.SCXML.Profile.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(model.XML)));
                if (profile is not null)
                {
                    // A profile carrying no hub id (0) is stamped with the requested id and its
                    // document attribute updated before writing; an existing nonzero id is kept as
                    // is.
                    if (profile.QUAREBEXId == 0)
                    {
                        profile.QUAREBEXId = profileId;
                        AlvoTro.SCXML.Profile.SetQUAREBEXIdAttribute(profile);
                    }
                    AlvoTro.SCXML.Profile.Write(profile.GetDoc(), filePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Load and write errors are rethrown wrapped, with the target folder in the
                // message and the original exception as inner exception.
                throw new Exception("Failed writing profile to '" + folder + "'",ex);
            }
        }
        /// <summary>
        /// Errors thrown by the delete request are caught and returned inside the response object;
        /// a request that completes without throwing gives a response with a null error.
        /// </summary>
        public async Task<IHttpResponse<bool>> DeleteHostedControlProfile(int profileId)
        {
            try
            {
                await _client.Delete<bool>($"{ENDPOINT_DELETE_HOSTEDCONTROLPROFILE}/{profileId}");
                return new AvaloniaHttpResponse<bool>(false, null);
            }
            catch (Exception ex)
            {
                return new AvaloniaHttpResponse<bool>(false, ex);
            }
        }
        #endregion
    }
}
