/*
 * CRUD client for role assignments, typed as RoleAssignment for reads and RoleAssignmentWrite for
 * writes, with all request logic in the generic base.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class RoleAssignmentsClient : CrudApiClient<RoleAssignment, RoleAssignmentWrite>, IRoleAssignmentsClient
    {
        public RoleAssignmentsClient() : base() { }
        public RoleAssignmentsClient(HttpApiClientBase client) : base(client) { }
        public RoleAssignmentsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        /// <summary>
        /// The prefix uses camel case and has no leading slash.
        /// </summary>
        public override string UrlPrefix { get => "roleAssignments"; }
    }
}
