/*
 * Result wrapper holding a success flag, the value and any captured error.
 */
using AlvoTro.Api.DTO;
using System;

namespace AlvoTro.Platform
{
    public interface IHttpResponse<T>
    {
        bool IsSuccess { get; }
        T Value { get; }
        Exception Error { get; }
    }
}
