/*
 * Fluent helpers that change an HTTP-based client's options in place and return the same client
 * for chaining; other IApiClient implementations are returned unchanged.
 */
using System.Linq;

namespace BrivaTix.Core.Api.Client
{
    public static class HttpApiClientExtensions
    {
        public static T UsingScope<T>(this T client, params CoreApiScope[] scope) where T : IApiClient
        {
            if (client is HttpApiClientBase baseClient)
            {
                // Scopes are joined by single spaces, so two values become their names with one
                // space between them; an empty array makes Aggregate throw, and clients sharing
                // this options object see the change.
                baseClient._options.DefaultScope = scope.Aggregate((c, n) => $"{c} {n}");
            }

            return client;
        }

        public static T UsingQueryOptions<T>(this T client, CoreApiQueryOptions options) where T : IApiClient
        {
            if (client is HttpApiClientBase baseClient)
            {
                baseClient._options.QueryOptions = options;
            }

            return client;
        }

    }
}
