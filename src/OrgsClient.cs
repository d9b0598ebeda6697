/*
 * CRUD client for orgs, typed as Org for reads and OrgWrite for writes, under the versioned orgs
 * prefix.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class OrgsClient : CrudApiClient<Org, OrgWrite>, IOrgsClient
    {
        public OrgsClient() : base() { }
        public OrgsClient(HttpApiClientBase client) : base(client) { }
        public OrgsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        /// <summary>
        /// Unlike the affiliation, consent and relation prefixes, this one starts with a slash and
        /// includes a version segment.
        /// </summary>
        public override string UrlPrefix { get => "/v2/orgs"; }
    }
}
