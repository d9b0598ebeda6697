/*
 * CRUD client for the members of a single group: the group id is fixed at construction and built
 * into the URL prefix, so each group needs its own instance.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class GroupMembersClient : CrudApiClient<GroupMember, GroupMemberWrite>
    {
        /// <summary>
        /// Recomputed from groupUid on every access: "abc" gives "/groups/abc/members", and a null
        /// groupUid gives "/groups//members".
        /// </summary>
        public override string UrlPrefix { get => "/groups/" + groupUid + "/members"; }

        private string groupUid;

        public GroupMembersClient(string groupUid) : base() 
        { 
            this.groupUid = groupUid; 
        }

        public GroupMembersClient(string groupUid, HttpApiClientBase client) : base(client)
        {
            this.groupUid = groupUid; 
        }
        
        public GroupMembersClient(string groupUid, HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) 
        {
            this.groupUid = groupUid; 
        }
    }
}
