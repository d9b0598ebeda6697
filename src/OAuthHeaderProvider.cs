/*
 * Fetches OAuth client-credentials access tokens and turns them into Bearer headers. Tokens are
 * cached in process-wide static dictionaries keyed by authority, scope, client id and audience. A
 * cached token whose stored expiry is still ahead is returned at once. Otherwise a per-key
 * semaphore lets one caller request a new token while the others wait, and they reuse that token
 * afterwards. The expiry is read from the JWT payload and shortened by a tenth of the remaining
 * lifetime. A failed or unusable response throws UnauthorizedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client
{
    public class OAuthHeaderProvider : IAuthHeaderProvider
    {
        /// <summary>
        /// Static, so every instance in the process shares a cached token when the keys match; each
        /// value holds the cache-until time and the raw token.
        /// </summary>
        protected static ConcurrentDictionary<string, (DateTimeOffset, string)> _tokens = new();
        /// <summary>
        /// One semaphore per token key, created with a count of 1 so it acts as an async lock; the
        /// code never removes entries.
        /// </summary>
        protected static ConcurrentDictionary<string, SemaphoreSlim> _semaphores = new();

        private readonly OAuthOptions _options;
        private readonly IHttpClientFactory _clientFactory;
        /// <summary>
        /// Returns false here; it is virtual so that a derived provider can report otherwise.
        /// </summary>
        public virtual bool FirstParty => false;

        public OAuthHeaderProvider(OAuthOptions options, IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
            _options = options;
        }

        internal OAuthHeaderProvider(OAuthOptions options)
        {
            // Without an injected factory, the provider creates its own.
            _clientFactory = new HttpApiClientBase.TransientHttpClientFactory();
            _options = options;
        }

        public async Task<AuthenticationHeaderValue> GetAuthHeaderAsync(params string[] scopes)
        {
            // Joins the scopes with single spaces: ["a","b"] gives "a b", and null or empty input
            // gives "".
            var scope = (scopes == null || scopes.Length == 0 ? new[] { "" } : scopes).Aggregate((c, n) => $"{c} {n}");
            // For example, Authority|a b|ClientId|Audience. A different scope order gives a
            // different key and a separately fetched token.
            var tokenKey = $"{_options.Authority}|{scope}|{_options.ClientId}|{_options.Audience}";

            // Lock-free fast path for a cached token that has not yet expired.
            if (_tokens.TryGetValue(tokenKey, out var res) && res.Item1 > DateTimeOffset.Now)
                return new AuthenticationHeaderValue("Bearer", res.Item2);

            // GetOrAdd may build a semaphore that is discarded when another caller adds first; all
            // callers then wait on the stored one.
            var requestLock = _semaphores.GetOrAdd(tokenKey, new SemaphoreSlim(1));

            await requestLock.WaitAsync();
            try 
            {
                // Someone else might have updated the token while we were locked
                if (_tokens.TryGetValue(tokenKey, out res) && res.Item1 > DateTimeOffset.Now)
                    return new AuthenticationHeaderValue("Bearer", res.Item2);

                var http = _clientFactory.CreateClient("oauth");
                // Null option values are sent as empty strings in the form-encoded body.
                var contentPairs = new Dictionary<string, string> {
                    ["grant_type"] = "client_credentials",
                    ["client_id"] = _options.ClientId ?? "",
                    ["client_secret"] = _options.ClientSecret ?? "",
                    ["audience"] = _options.Audience ?? "",
                    ["scope"] = scope ?? ""
                }.ToList();

                // Extra parameters are appended after the standard ones, so a key already present
                // is sent twice rather than replaced.
                if (_options.ExtraParams != null)
                    contentPairs.AddRange(_options.ExtraParams.ToList());

                // Trimming joins authority and endpoint with exactly one slash, even when the
                // authority ends with "/" and the endpoint starts with one.
                var request = new HttpRequestMessage
                {
                    RequestUri = new Uri(_options.Authority.TrimEnd('/') + "/" + _options.TokenEndpoint.TrimStart('/')),
                    Content = new FormUrlEncodedContent(contentPairs),
                    Method = HttpMethod.Post
                };

                var response = await http.SendAsync(request);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = JsonConvert.DeserializeAnonymousType(responseBody, new { access_token = "", token_type = "" });

                    // Requires a non-empty token containing a dot, that is, JWT-shaped; anything
                    // else ends in the exception below.
                    if (jsonResponse != null && !string.IsNullOrEmpty(jsonResponse.access_token) && jsonResponse.access_token.Contains('.'))
                    {
                        // Take expiration date from the JWT token. This is more reliable than "expires_in", which
                        // a malicious auth server could use to tell the client to cache the token for too long.

                        var tokenContent = jsonResponse.access_token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                        // The payload is base64url, so it is mapped to base64 and padded to a
                        // multiple of 4: a 22-character segment gets two "=" to reach 24.
                        while (tokenContent.Length % 4 != 0)
                        {
                            tokenContent += "=";
                        }

                        // Reads only the exp claim, so a missing exp becomes 0, an expiry far in
                        // the past, and ends in the exception; malformed base64 makes Convert
                        // throw FormatException.
                        var tokenBody = JsonConvert.DeserializeAnonymousType(Encoding.UTF8.GetString(Convert.FromBase64String(tokenContent)), new { exp = 0 });

                        if (tokenBody != null)
                        {
                            var tokenExpiration = DateTimeOffset.FromUnixTimeSeconds(tokenBody.exp);
                            // Example: with exp 3600 s away, the margin is 360 s and the token is
                            // cached until 3240 s from now.
                            var safetyTimespan = TimeSpan.FromSeconds((tokenExpiration - DateTimeOffset.Now).TotalSeconds / 10.0d);
                            tokenExpiration -= safetyTimespan;
                            
                            // An exp already in the past stays in the past after the adjustment,
                            // so that token is neither cached nor returned.
                            if (tokenExpiration > DateTimeOffset.Now)
                            {
                                _tokens[tokenKey] = (tokenExpiration, jsonResponse.access_token);
                                return new AuthenticationHeaderValue("Bearer", jsonResponse.access_token);
                            }
                        }
                    }

                    // Reached when the body does not parse, lacks a usable token, or carries an
                    // expired one.
                    throw new UnauthorizedException("Failed to retrieve valid access token from authentication server. Payload was invalid or empty.");
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Only 403 responses add the server's error_description; if the body parses to
                    // null, the message just ends without it.
                    var failureResponse = JsonConvert.DeserializeAnonymousType(responseBody, new { error = "", error_description = "" });
                    throw new UnauthorizedException("Failed to retrieve valid access token from authentication server. " + failureResponse?.error_description);
                }
                else
                    throw new UnauthorizedException("Failed to retrieve valid access token from authentication server.");
            }
            finally
            {
                // Released in finally, so a thrown exception cannot leave the key locked for later
                // callers.
                requestLock.Release();
            }
        }
    }
}
