/*
 * Builds one HTTP client from options and exposes a set of resource clients that all run over it.
 * The CoreApiOptions constructor starts from the per-environment OAuth and base-path defaults in
 * DefaultEnvironmentConfig and applies any non-empty overrides. Every constructor that sets
 * _httpClient then calls Initialize, which hands that same instance to each sub-client. Because of
 * this sharing, UsingScope and UsingQueryOptions change the settings for every sub-client of the
 * instance at once, and both return this for chaining.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace BrivaTix.Core.Api.Client
{
    public class CoreApiClient : ICoreApiClient
    {
        /// <summary>
        /// Shared by every sub-client; each constructor sets it except the parameterless one.
        /// </summary>
        private HttpApiClientBase _httpClient;

        public IPersonsClient Persons { get; private set; }
        public ICountriesClient Countries { get; private set; }
        public IRelationsClient Relations { get; private set; }
        public IOrgsClient Orgs { get; private set; }
        public IAffiliationsClient Affiliations { get; private set; }
        public IConsentsClient Consents { get; private set; }
        public IRolesClient Roles { get; private set; }
        public IRoleAssignmentsClient RoleAssignments { get; private set; }
        public IGroupsClient Groups { get; private set; }

        /// <summary>
        /// Neither sets _httpClient nor calls Initialize, so _httpClient and every sub-client
        /// property stay null.
        /// </summary>
        public CoreApiClient() : base() { }

        public CoreApiClient(CoreApiOptions options, IHttpClientFactory clientFactory = null)
        {
            // GetOauthOptions returns a new object on each call, so overriding its fields below
            // does not touch any other client's settings.
            OAuthOptions oauth = DefaultEnvironmentConfig.GetOauthOptions(options.Environment);

            // Null or empty overrides keep the environment default; for example, a null Audience
            // with Environment Sandbox keeps the Sandbox audience.
            if (!string.IsNullOrEmpty(options.Audience))
                oauth.Audience = options.Audience;

            if (!string.IsNullOrEmpty(options.Authority))
                oauth.Authority = options.Authority;

            if (!string.IsNullOrEmpty(options.TokenEndpoint))
                oauth.TokenEndpoint = options.TokenEndpoint;

            // The given dictionary replaces the environment extras rather than merging with them,
            // so on Emulator any ExtraOauthParams drops the default custom_claims entry.
            if (options.ExtraOauthParams != null)
                oauth.ExtraParams = options.ExtraOauthParams;
                
            // Credentials are copied without checks, so null values pass through as null.
            oauth.ClientId = options.ClientId;
            oauth.ClientSecret = options.ClientSecret;

            // The environment default is used only when ApiBasePath is null or empty.
            string apiBasePath = string.IsNullOrEmpty(options.ApiBasePath) ? 
                DefaultEnvironmentConfig.GetApiBasePath(options.Environment) : 
                options.ApiBasePath;

            // string.Join calls ToString on each CoreApiScope, which returns its Value:
            // [PersonsRead, OrgsRead] becomes "persons#read orgs#read", and null Scopes gives "".
            // Null QueryOptions become fresh defaults.
            var hcOptions = new HttpApiClientOptions 
            {
                ApiBasePath = apiBasePath,
                DefaultScope = string.Join(" ", options.Scopes ?? new List<CoreApiScope>()),
                QueryOptions = options.QueryOptions ?? new CoreApiQueryOptions()
            };
            
            _httpClient = new HttpApiClientBase(hcOptions, oauth, clientFactory);

            // This must come after _httpClient is assigned, because each sub-client is constructed
            // with it.
            Initialize();
        }

        /// <summary>
        /// Uses the supplied header provider instead of OAuth options, and passes no client
        /// factory.
        /// </summary>
        public CoreApiClient(HttpApiClientOptions options, IAuthHeaderProvider tokenProvider)
        {
            _httpClient = new HttpApiClientBase(options, tokenProvider, null);
            Initialize();
        }

        public CoreApiClient(HttpApiClientOptions options, IAuthHeaderProvider tokenProvider, IHttpClientFactory clientFactory)
        {
            _httpClient = new HttpApiClientBase(options, tokenProvider, clientFactory);
            Initialize();
        }

        public CoreApiClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory)
        {
            _httpClient = new HttpApiClientBase(options, oauth, clientFactory);
            Initialize();
        }

        /// <summary>
        /// Virtual so that a derived client can build different sub-clients; each one here receives
        /// the same _httpClient instance.
        /// </summary>
        protected virtual void Initialize()
        {
            Persons = new PersonsClient(_httpClient);
            Countries = new CountriesClient(_httpClient);
            Relations = new RelationsClient(_httpClient);
            Affiliations = new AffiliationsClient(_httpClient);
            Orgs = new OrgsClient(_httpClient);
            Consents = new ConsentsClient(_httpClient);
            Roles = new RolesClient(_httpClient);
            RoleAssignments = new RoleAssignmentsClient(_httpClient);
            Groups = new GroupsClient(_httpClient);
        }

        public ICoreApiClient UsingScope(params CoreApiScope[] scope)
        {
            // The scope is set on the shared client, so it applies to every sub-client of this
            // instance.
            _httpClient.UsingScope(scope);
            return this;
        }

        public ICoreApiClient UsingQueryOptions(CoreApiQueryOptions opts)
        {
            _httpClient.UsingQueryOptions(opts);
            return this;
        }

        public ICoreApiClient UsingQueryOptions(Action<CoreApiQueryOptions> opts)
        {
            // The callback works on a copy of the current options, or of new defaults when they
            // are null or not CoreApiQueryOptions. Through Clone, the copy still shares its
            // IncludeInactive array with the original.
            var actualOpts = (_httpClient._options.QueryOptions as CoreApiQueryOptions ?? new CoreApiQueryOptions()).Clone();
            
            // A null callback just reinstalls an unchanged copy of the current options.
            if (opts != null)
                opts(actualOpts);

            _httpClient.UsingQueryOptions(actualOpts);
            return this;
        }

        public async Task<bool> RefreshTestData()
        {
            // Posts an empty body to "refresh-data" under the shared client's UrlPrefix, resolved
            // against ApiBasePath by the standard Uri rules.
            var res = await _httpClient._clientFactory.CreateClient()
                .PostAsync(new Uri(new Uri(_httpClient._options.ApiBasePath), $"{_httpClient.UrlPrefix}/refresh-data"), null);

            // A non-success status gives false; exceptions thrown by PostAsync still propagate.
            if (res.IsSuccessStatusCode)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Static lookups of the default base path and OAuth settings for each CoreApiEnvironment.
    /// </summary>
    public class DefaultEnvironmentConfig 
    {
        public static string GetApiBasePath(CoreApiEnvironment env)
        {
            // Any unmatched environment value falls back to the same base path as Prod.
            return env switch
            {
                CoreApiEnvironment.Prod => "https://api.example",
                CoreApiEnvironment.Sandbox => "https://sandbox-api.example",
                CoreApiEnvironment.Dev => "https://dev-api.example",
                CoreApiEnvironment.Emulator => "http://localhost:3010",
                _ => "https://api.example",
            };
        }

        public static OAuthOptions GetOauthOptions(CoreApiEnvironment env)
        {
            // Each call builds a new OAuthOptions, so callers can change the result freely.
            // Unmatched values get the Prod settings. Only Emulator sets ExtraParams and uses a
            // different token endpoint.
            return env switch
            {
                CoreApiEnvironment.Prod => new OAuthOptions
                {
                    Audience = "api.example",
                    Authority = "https://login.example",
                    TokenEndpoint = "/oauth/token",
                },
                CoreApiEnvironment.Sandbox => new OAuthOptions
                {
                    Audience = "sandbox-api.example",
                    Authority = "https://sso-sandbox.example",
                    TokenEndpoint = "/oauth/token",
                },
                CoreApiEnvironment.Dev => new OAuthOptions
                {
                    Audience = "dev-api.example",
                    Authority = "https://sso-dev.example",
                    TokenEndpoint = "/oauth/token",
                },
                CoreApiEnvironment.Emulator => new OAuthOptions
                {
                    Audience = "localhost:3020",
                    Authority = "http://localhost:3020",
                    TokenEndpoint = "/token",
                    ExtraParams = new()
                    {
                        ["custom_claims"] = "{\"orgs\": \"-\"}"
                    }
                },
                _ => new OAuthOptions
                {
                    Audience = "api.example",
                    Authority = "https://login.example",
                    TokenEndpoint = "/oauth/token",
                },
            };
        }
    }
}
