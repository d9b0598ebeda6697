/*
 * Declares per-verb HTTP calls that each take a URI and return a TResponse, plus a settable
 * UrlPrefix.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http.Headers;

namespace BrivaTix.Core.Api.Client
{
    public interface IHttpApiClient : IApiClient
    {
        string UrlPrefix { get; set; }

        /// <summary>
        /// TRequest cannot be inferred here because no payload is passed, so callers give both type
        /// arguments.
        /// </summary>
        Task<TResponse> DeleteAsync<TRequest, TResponse>(string uri,
            string scope = default,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the other verbs, reads take no scope argument.
        /// </summary>
        Task<TResponse> GetAsync<TResponse>(string uri,
            CancellationToken cancellationToken = default);

        Task<TResponse> PatchAsync<TRequest, TResponse>(string uri,
            TRequest payload, string scope = default,
            CancellationToken cancellationToken = default);

        Task<TResponse> PostAsync<TRequest, TResponse>(string uri,
            TRequest payload, string scope = default,
            CancellationToken cancellationToken = default);

        Task<TResponse> PutAsync<TRequest, TResponse>(string uri,
            TRequest payload, string scope = default,
            CancellationToken cancellationToken = default);
    }
}
