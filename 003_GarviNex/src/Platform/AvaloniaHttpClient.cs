/*
 * Sends GET, DELETE and POST requests either to a base server Uri plus a relative endpoint or to
 * an absolute Uri. It turns JSON responses into typed objects, or for downloads into a temporary
 * file. Each string-endpoint overload only builds the absolute Uri and forwards to its Uri
 * overload. Every request carries a User-Agent with the assembly version plus session and client
 * GUIDs; the session GUID is made once per instance, so all requests from one instance share it.
 * Failures are logged through the injected logger and mostly come back as default or null, except
 * in Delete.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using AlvoTro.Api.DTO;
using AlvoTro.Platform;
using ILogger=AlvoTro.Platform.ILogger;

namespace GarviNex.Platform;

/// <summary>
/// Every request builds a fresh HttpClient from CreateHttpClient, so the identifying headers are
/// set per request rather than shared; it is disposed when the request ends.
/// </summary>
public class AvaloniaHttpClient: IHttpClient {
    private ILogger _logger;
    /// <summary>
    /// Filled on the first read of Version so the assembly name is only looked up once.
    /// </summary>
    private Version? _version;
    public Version Version {
        get {
            if (_version == null) {
                _version = Assembly.GetExecutingAssembly().GetName().Version;
            }

            return _version;
        }
    }

    private Uri _serverUri;
    /// <summary>
    /// Generated once when the instance is built, unlike the client id, which the caller supplies.
    /// </summary>
    private Guid _sessionId { get; set; } = Guid.NewGuid();
    private Guid _clientId { get; set; }

    public Guid ClientId {
        get { return _clientId; }
    }

    public AvaloniaHttpClient(ILogger logger, Uri serverUri, Guid clientId) {
        _logger = logger;
        _serverUri = serverUri;
        _clientId = clientId;
    }

    private HttpClient CreateHttpClient() {
        var client = new HttpClient() {
            DefaultRequestHeaders = {
                {"User-Agent", $"GarviNex Client {Version}"}, {
                    "X-Session", $"{_sessionId}"
                }, {
                    "X-Client", $"{_clientId}"
                }
            }
        };

        return client;
    }

    public async Task<T?> Get<T>(string endpoint) {
        var uri = Path.Join(_serverUri.ToString(), endpoint);
        return await Get<T>(new Uri(uri));
    }

    public async Task<T?> Get<T>(Uri uri) {
        using var client = CreateHttpClient();
        try {
            using var response = await client.GetAsync(uri);
            response.EnsureSuccessStatusCode();

            var str = await response.Content.ReadAsStringAsync();
            // Web defaults match property names case-insensitively with camelCase, so a JSON
            // "userName" field fills a UserName property.
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            return JsonSerializer.Deserialize<T>(
                str,
                options
            );
        }
        catch (HttpRequestException ex) {
            // Every failure (transport error, non-success status, bad JSON or anything else) is
            // logged and yields default: null for reference types, zero for value types. Callers
            // therefore cannot tell a failure from a body of JSON null.
            _logger.Error($"Request to {uri} failed", ex);
            return default;
        }
        catch (JsonException) {
            _logger.Error("Unable to deserialize T from remote API");
            return default;
        }
        catch (Exception ex) {
            _logger.Error("Unknown error occured: " + ex.Message, ex);
            return default;
        }
    }

    public async Task<T?> Delete<T>(string endpoint) {
        var uri = Path.Join(_serverUri.ToString(), endpoint);
        return await Delete<T>(new Uri(uri));
    }

    /// <summary>
    /// Unlike Get, only HttpRequestException is caught, and it is rethrown after logging; a
    /// JsonException from bad content escapes without being logged.
    /// </summary>
    public async Task<T?> Delete<T>(Uri uri) {
        using var client = CreateHttpClient();
        try {
            using var response = await client.DeleteAsync(uri);
            response.EnsureSuccessStatusCode();

            var str = await response.Content.ReadAsStringAsync();
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

            return JsonSerializer.Deserialize<T>(
                str,
                options
            );
        }
        catch (HttpRequestException ex) {
            _logger.Error($"Request to {uri} failed", ex);
            // The caller turns it into a failed response.
            throw;
        }
    }


    public async Task<string?> Download(string endpoint) {
        var uri = Path.Join(_serverUri.ToString(), endpoint);
        return await Download(new Uri(uri));
    }

    public async Task<string?> Download(Uri uri) {
        using var client = CreateHttpClient();
        try {
            using var response = await client.GetAsync(uri);
            response.EnsureSuccessStatusCode();

            var raw = await response.Content.ReadAsByteArrayAsync();

            // GetTempFileName creates an empty file, so after the write it holds exactly the
            // downloaded bytes; the file is left for the caller to use and remove.
            var filename = Path.GetTempFileName();
            using var stream = File.OpenWrite(filename);
            await stream.WriteAsync(raw);
            // Closing here puts the bytes on disk before the path is handed back.
            stream.Close();
            return filename;
        }
        catch (HttpRequestException ex) {
            _logger.Error($"Request to {uri} failed", ex);
            // Only request failures give null; an IO error while writing the temp file propagates.
            return null;
        }
    }

    public async Task<TRet?> PostAsync<T, TRet>(string endpoint, T dto) where T : BaseDTO where TRet : BaseDTO {
        var uri = Path.Join(_serverUri.ToString(), endpoint);
        return await PostAsync<T, TRet>(new Uri(uri), dto);
    }
    
    public async Task<TRet?> PostAsync<T, TRet>(Uri uri, T dto) where T : BaseDTO where TRet : BaseDTO {
        using var client = CreateHttpClient();
        try {
            // PostAsJsonAsync and ReadFromJsonAsync use web JSON defaults, matching the options
            // Get and Delete build by hand.
            using var response = await client.PostAsJsonAsync(uri.ToString(), dto);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<TRet>();
        }
        catch (HttpRequestException ex) {
            // A JsonException from the response body is not caught and reaches the caller.
            _logger.Error($"Request to {uri} failed", ex);
            return default;
        }
    }
}
