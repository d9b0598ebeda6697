/*
 * CRUD client for relation records, typed as Relation for reads and RelationWrite for writes, with
 * all request logic in the generic base.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class RelationsClient : CrudApiClient<Relation, RelationWrite>, IRelationsClient
    {
        public RelationsClient() : base() { }
        /// <summary>
        /// CoreApiClient builds it this way so that it runs over the shared HttpApiClientBase.
        /// </summary>
        public RelationsClient(HttpApiClientBase client) : base(client) { }
        public RelationsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        public override string UrlPrefix { get => "relations"; }
    }
}
