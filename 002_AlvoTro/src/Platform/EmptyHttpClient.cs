/*
 * Fills the IHttpClient role when no HTTP access exists. IsAvailable returns false, while every
 * other member, including the ClientId and Version getters, throws NotImplementedException. A
 * caller must check IsAvailable before anything else, since even reading a property throws.
 */
using System;
using AlvoTro.Api.DTO;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace AlvoTro.Platform
{
    public class EmptyHttpClient : IHttpClient
    {
        /// <summary>
        /// Expression-bodied, so the exception comes on each read and not at construction.
        /// </summary>
        public Guid ClientId => throw new NotImplementedException();
        public Version Version => throw new NotImplementedException();
        /// <summary>
        /// The only member that returns normally.
        /// </summary>
        public bool IsAvailable => false;

        public Task<T> Delete<T>(Uri uri)
        {
            throw new NotImplementedException();
        }

        public Task<T> Delete<T>(string endpoint)
        {
            throw new NotImplementedException();
        }

        public Task<string> Download(Uri uri)
        {
            throw new NotImplementedException();
        }

        public Task<string> Download(string endpoint)
        {
            throw new NotImplementedException();
        }

        public Task<T> Get<T>(Uri uri)
        {
            throw new NotImplementedException();
        }

        public Task<T> Get<T>(string endpoint)
        {
            throw new NotImplementedException();
        }

        public Task<TRet> PostAsync<T, TRet>(Uri uri, T dto)
            where T : BaseDTO
            where TRet : BaseDTO
        {
            throw new NotImplementedException();
        }

        public Task<TRet> PostAsync<T, TRet>(string endpoint, T dto)
            where T : BaseDTO
            where TRet : BaseDTO
        {
            throw new NotImplementedException();
        }
    }
}
