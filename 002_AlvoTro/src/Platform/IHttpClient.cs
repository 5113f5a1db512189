/*
 * HTTP contract for the API. Each operation has an absolute-Uri overload and an endpoint-string
 * overload, results come back typed as the requested type, and Download returns text. PostAsync
 * only accepts and returns BaseDTO subclasses.
 */
using AlvoTro.Api.DTO;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace AlvoTro.Platform
{
    public interface IHttpClient
    {
        Guid ClientId { get; }
        Version Version { get; }
        Task<T> Get<T>(Uri uri);
        Task<T> Get<T>(string endpoint);
        Task<TRet> PostAsync<T, TRet>(Uri uri, T dto) where T : BaseDTO where TRet : BaseDTO;
        Task<TRet> PostAsync<T, TRet>(string endpoint, T dto) where T : BaseDTO where TRet : BaseDTO;
        Task<T> Delete<T>(Uri uri);
        Task<T> Delete<T>(string endpoint);
        Task<string> Download(Uri uri);
        Task<string> Download(string endpoint);
    }
}
