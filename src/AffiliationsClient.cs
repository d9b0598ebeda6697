/*
 * CRUD client for affiliation records: the generic CrudApiClient does the work, with Affiliation
 * for reads and AffiliationWrite for writes, under a fixed URL prefix.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class AffiliationsClient : CrudApiClient<Affiliation, AffiliationWrite>, IAffiliationsClient
    {
        public AffiliationsClient() : base() { }
        /// <summary>
        /// CoreApiClient uses this constructor so that every resource client shares one
        /// HttpApiClientBase.
        /// </summary>
        public AffiliationsClient(HttpApiClientBase client) : base(client) { }
        public AffiliationsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        public override string UrlPrefix { get => "affiliations"; }
    }
}
