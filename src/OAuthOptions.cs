/*
 * Settings for getting OAuth tokens: authority, client credentials, token endpoint, audience and
 * extra request parameters.
 */
using System.Collections.Generic;

namespace BrivaTix.Core.Api.Client
{
    public class OAuthOptions
    {
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TokenEndpoint { get; set;  }
        public string Audience { get; set;  }

        public Dictionary<string, string> ExtraParams { get; set; }
    }
}
