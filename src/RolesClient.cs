/*
 * CRUD client for roles, typed as Role for reads and RoleWrite for writes, with all request logic
 * in the generic base.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class RolesClient : CrudApiClient<Role, RoleWrite>, IRolesClient
    {
        public RolesClient() : base() { }
        public RolesClient(HttpApiClientBase client) : base(client) { }
        public RolesClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        /// <summary>
        /// Unlike the plain prefixes of the relations and roleAssignments clients, this one starts
        /// with a slash.
        /// </summary>
        public override string UrlPrefix { get => "/roles"; }
    }
}
