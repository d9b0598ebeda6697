/*
 * Shared HTTP plumbing for the API clients: it builds an authenticated HttpClient for each
 * request, sends GET, POST, PUT, PATCH or DELETE calls under a UrlPrefix, and turns JSON replies
 * into typed results. Each request asks the auth header provider for a header for the given or
 * default scope, sets a JSON Accept header and the current UI language, and uses the options' base
 * path. Two static Newtonsoft settings, built once, are shared by every instance: reads use
 * camelCase and tolerate unknown or badly typed members, while writes only use camelCase. A status
 * outside the success range becomes an ApiRequestException carrying the status code, the raw body
 * and the parsed error object.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace BrivaTix.Core.Api.Client
{
    public class HttpApiClientBase : IHttpApiClient, IApiClient
    {
        /// <summary>
        /// Prepended to every request path; CrudApiClient makes subclasses supply it, and an empty
        /// value sends requests relative to ApiBasePath.
        /// </summary>
        public virtual string UrlPrefix { get; set; } = "";

        /// <summary>
        /// These are internal because CrudApiClient's copy constructor and the UsingScope and
        /// UsingQueryOptions extensions read or change them directly.
        /// </summary>
        internal IHttpClientFactory _clientFactory;
        internal HttpApiClientOptions _options;
        internal IAuthHeaderProvider _tokenProvider;

        internal HttpApiClientBase() { }

        internal static JsonSerializerSettings _readSerializerSettings;
        internal static JsonSerializerSettings _writeSerializerSettings;

        static HttpApiClientBase()
        {
            var resolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };

            _readSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = resolver,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Error = (o, e) =>
                {
                    if (e.ErrorContext.Member != null)
                    {
                        e.ErrorContext.Handled = true;
                    }
                },
            };

            // The converter gets DefaultNamingStrategy, so enums are read and written by their
            // declared names, not camelCased.
            _readSerializerSettings.Converters.Add(
                new StringEnumConverter { NamingStrategy = new DefaultNamingStrategy() }
            );

            _writeSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = resolver,
            };

            _writeSerializerSettings.Converters.Add(
                new StringEnumConverter { NamingStrategy = new DefaultNamingStrategy() }
            );
        }

        public HttpApiClientBase(HttpApiClientOptions options, IAuthHeaderProvider tokenProvider, IHttpClientFactory clientFactory = null)
        {
            // Without a factory, TransientHttpClientFactory is used, and it hands out clients that
            // share one pooled handler.
            _clientFactory = clientFactory ?? new TransientHttpClientFactory();
            _tokenProvider = tokenProvider;
            _options = options;
        }

        public HttpApiClientBase(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory = null)
        {
            _clientFactory = clientFactory ?? new TransientHttpClientFactory();

            // The OAuth header provider gets the same factory instance, so token requests and API
            // calls are made through one factory.
            _tokenProvider = new OAuthHeaderProvider(oauth, _clientFactory);

            _options = options;
        }

        protected async Task<HttpClient> CreateClient(params string[] scopes)
        {
            var client = _clientFactory.CreateClient();

            // Clearing removes any default headers a factory-provided client already carries
            // before this call's headers are set.
            client.DefaultRequestHeaders.Clear();
            // The scopes arrive as given, for example a single space-joined DefaultScope string
            // built by UsingScope.
            client.DefaultRequestHeaders.Authorization = await _tokenProvider.GetAuthHeaderAsync(scopes);

            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json")
            );
            client.DefaultRequestHeaders.Add(
                "accept-language", System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
            );

            // ApiBasePath must be an absolute URI; an empty or relative value makes the Uri
            // constructor throw.
            client.BaseAddress = new Uri(_options.ApiBasePath);
            return client;
        }

        /// <summary>
        /// Retrieves data from specified uri
        /// </summary>
        /// <typeparam name="TResponse"></typeparam>
        /// <param name="uri">
        /// Relative target uri
        /// </param>
        /// <returns></returns>
        public async Task<TResponse> GetAsync<TResponse>(string uri, CancellationToken cancellationToken = default(CancellationToken))
        {
            // GET adds no slash between prefix and path, so callers pass the leading "/" or "?"
            // themselves, unlike the other verbs.
            uri = UrlPrefix + uri;
            // Every GET carries the options parameter, and a null QueryOptions is serialized and
            // sent as "options=null".
            uri = AddQueryOptionsToUri(uri, _options.QueryOptions);

            var client = await CreateClient(_options.DefaultScope);
            var response = await client.GetAsync(uri, cancellationToken);

            // The body is read before the status check so that a failure can report it in the
            // exception.
            var content = await response.Content.ReadAsStringAsync() ?? "";

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TResponse>(content, _readSerializerSettings);
            }

            throw new ApiRequestException(
                $"Failed to retrieve data from {uri}. Status code: {response.StatusCode}. Content: {content ?? ""}",
                (int)response.StatusCode,
                content ?? "",
                ParseErrorResponse(content));
        }

        public async Task<TResponse> PostAsync<TRequest, TResponse>(string uri, TRequest payload, string scope = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The other verbs insert a slash, so an empty uri posts to UrlPrefix + "/"; unlike
            // GET, they add no options parameter.
            uri = UrlPrefix + "/" + uri;

            var client = await CreateClient(scope ?? _options.DefaultScope);
            var message = JsonConvert.SerializeObject(payload, _writeSerializerSettings);

            // StringContent built from a bare string is sent as text/plain with UTF-8, since no
            // media type is given.
            var content = new StringContent(message);
            var response = await client.PostAsync(uri, content, cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TResponse>(responseContent, _readSerializerSettings);
            }

            throw new ApiRequestException(
                $"Failed to post data to {uri}. Status code: {response.StatusCode}. Content: {responseContent ?? ""}",
                (int)response.StatusCode,
                responseContent ?? "",
                ParseErrorResponse(responseContent));
        }

        public async Task<TResponse> PutAsync<TRequest, TResponse>(string uri, TRequest payload, string scope = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            uri = UrlPrefix + "/" + uri;

            var client = await CreateClient(scope ?? _options.DefaultScope);
            var message = JsonConvert.SerializeObject(payload, _writeSerializerSettings);

            var content = new StringContent(message);
            var response = await client.PutAsync(uri, content, cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TResponse>(responseContent, _readSerializerSettings);
            }

            throw new ApiRequestException(
                $"Failed to retrieve data from {uri}. Status code: {response.StatusCode}. Content: {responseContent ?? ""}",
                (int)response.StatusCode,
                responseContent ?? "",
                ParseErrorResponse(responseContent));
        }

        public async Task<TResponse> PatchAsync<TRequest, TResponse>(string uri, TRequest payload, string scope = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            uri = UrlPrefix + "/" + uri;

            var client = await CreateClient(scope ?? _options.DefaultScope);
            var message = JsonConvert.SerializeObject(payload, _writeSerializerSettings);

            var content = new StringContent(message);
            // Same flow as PostAsync, sent with HttpClient.PatchAsync.
            var response = await client.PatchAsync(uri, content, cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TResponse>(responseContent, _readSerializerSettings);
            }

            throw new ApiRequestException(
                $"Failed to retrieve data from {uri}. Status code: {response.StatusCode}. Content: {responseContent ?? ""}",
                (int)response.StatusCode,
                responseContent ?? "",
                ParseErrorResponse(responseContent));
        }

        /// <summary>
        /// TRequest is not used anywhere in this method; only TResponse shapes the result.
        /// </summary>
        public async Task<TResponse> DeleteAsync<TRequest, TResponse>(string uri, string scope = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            uri = UrlPrefix + "/" + uri;

            var client = await CreateClient(scope ?? _options.DefaultScope);
            var response = await client.DeleteAsync(uri, cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TResponse>(responseContent, _readSerializerSettings);
            }

            throw new ApiRequestException(
                $"Failed to retrieve data from {uri}. Status code: {response.StatusCode}. Content: {responseContent ?? ""}",
                (int)response.StatusCode,
                responseContent ?? "",
                ParseErrorResponse(responseContent));
        }

        private string AddQueryOptionsToUri(string uri, object queryOptions)
        {
            // This uses JsonConvert's default settings, not the camelCase ones; an anonymous new {
            // a = 1 } appends "options=%7B%22a%22%3A1%7D".
            var queryOptionsParam = "options=" + WebUtility.UrlEncode(JsonConvert.SerializeObject(queryOptions));
            // Choosing & or ? keeps a query string already built by FindAsync intact.
            if (uri.Contains("?"))
            {
                uri += "&";
            }
            else
            {
                uri += "?";
            }
            uri += queryOptionsParam;
            return uri;
        }

        protected ApiResponseErrorData ParseErrorResponse(string content)
        {
            var error = new ApiResponseErrorData();
            // An empty body, a null parse result or a parse failure all leave a fresh
            // ApiResponseErrorData, so this never returns null.
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    error = JsonConvert.DeserializeObject<ApiResponseErrorData>(content, _readSerializerSettings) ?? new ApiResponseErrorData();
                }
                catch { /* ignored */ }
            }
            return error;
        }


        /// <summary>
        /// Ignores the client name and returns a new HttpClient on each call. All of them send
        /// through one shared handler, so its pooled connections are reused instead of each client
        /// opening its own.
        /// </summary>
        internal class TransientHttpClientFactory : IHttpClientFactory
        {
            // Connections are renewed after a while so DNS changes are seen; no cookies are kept
            // between the requests of different clients.
            internal static readonly HttpMessageHandler SharedHandler = new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
                UseCookies = false,
            };

            public HttpClient CreateClient(string name)
            {
                // Passing false keeps the shared handler alive when this HttpClient is disposed.
                return new HttpClient(SharedHandler, false);
            }
        }
    }
}
