using BrivaTix.Core.Api.Client.Model;
using System.Collections.Generic;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Settings for CoreApiClient; empty override strings fall back to the environment preset.
    /// </summary>
    public class CoreApiOptions
    {
        public CoreApiEnvironment Environment { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public IEnumerable<CoreApiScope> Scopes { get; set; }
        
        /// <summary>
        /// Defaults to an empty options instance, so no null check is needed.
        /// </summary>
        public CoreApiQueryOptions QueryOptions { get; set; } = new();
        
        /// <summary>
        /// Use custom authority (OAuth base address)
        /// </summary>
        public string Authority { get; set; }

        /// <summary>
        /// Use custom token endpoint
        /// </summary>
        public string TokenEndpoint { get; set; }

        /// <summary>
        /// Use custom audience (overrides OAuthOptions.Audience)
        /// </summary>
        public string Audience { get; set; }

        /// <summary>
        /// Use custom ApiBasePath, must match OAuth Audience
        /// </summary>
        public string ApiBasePath { get; set; }

        /// <summary>
        /// When set, replaces the preset extra token form fields rather than merging with them.
        /// </summary>
        public Dictionary<string, string> ExtraOauthParams { get; set; }
    }
}
