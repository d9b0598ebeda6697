/*
 * CRUD client for consent records, typed as Consent for reads and ConsentWrite for writes, with
 * all request logic in the generic base.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class ConsentsClient : CrudApiClient<Consent, ConsentWrite>, IConsentsClient
    {
        public ConsentsClient() : base() { }
        /// <summary>
        /// CoreApiClient builds it this way so that it runs over the same shared HttpApiClientBase.
        /// </summary>
        public ConsentsClient(HttpApiClientBase client) : base(client) { }
        public ConsentsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        public override string UrlPrefix { get => "consents"; }
    }
}
