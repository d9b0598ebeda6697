/*
 * CRUD client for groups that also handles each group's members. It builds a new
 * GroupMembersClient for the given group on every member call, constructed on this client itself.
 * Each member method then forwards its arguments and cancellation token to the matching generic
 * member operation.
 */
using System;
using System.Net.Http;
using System.Linq.Expressions;
using System.Linq;
using BrivaTix.Core.Api.Client.Model;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaTix.Core.Api.Client
{
    public class GroupsClient : CrudApiClient<Group, GroupWrite>, IGroupsClient
    {
        public GroupsClient() : base() { }
        public GroupsClient(HttpApiClientBase client) : base(client) { }
        public GroupsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        public override string UrlPrefix { get => "/groups"; }

        /// <summary>
        /// Passing this compiles because this client converts to HttpApiClientBase; each call gets
        /// a new, short-lived members client.
        /// </summary>
        private GroupMembersClient GetMembersClient(string groupUid)
        {
            return new GroupMembersClient(groupUid, this);
        }

        public Task<Result<GroupMember>> GetMemberAsync(string groupUid, string memberUid, CancellationToken cancellationToken = default)
        {
            // ToString on a string returns the same string; a null memberUid throws
            // NullReferenceException before any request is made.
            return GetMembersClient(groupUid).GetAsync(memberUid.ToString(), cancellationToken);
        }

        public Task<ResultList<GroupMember>> GetAllMembersAsync(string groupUid, CancellationToken cancellationToken = default)
        {
            // Uses the unfiltered members queryable, so the result is whatever its FetchAsync
            // returns for the group.
            return GetMembersQueryable(groupUid).FetchAsync(cancellationToken);
        }

        public Task<ResultList<GroupMember>> FindMembersAsync(string groupUid, Expression<Func<GroupMember, bool>> filter, int? limit = null, int? offset = null, string sort = null, string fields = null, CancellationToken cancellationToken = default)
        {
            // The null argument fills the base FindAsync parameter between fields and the token,
            // which these overloads do not expose.
            return GetMembersClient(groupUid).FindAsync(filter, limit, offset, sort, fields, null, cancellationToken);
        }

        public Task<ResultList<GroupMember>> FindMembersAsync(string groupUid, string filter = null, int? limit = null, int? offset = null, string sort = null, string fields = null, CancellationToken cancellationToken = default)
        {
            return GetMembersClient(groupUid).FindAsync(filter, limit, offset, sort, fields, null, cancellationToken);
        }

        public IQueryable<GroupMember> GetMembersQueryable(string groupUid, Expression<Func<GroupMember, bool>> filter = null)
        {
            return GetMembersClient(groupUid).GetQueryable(filter);
        }

        /// <summary>
        /// The new member is created under this group's members prefix.
        /// </summary>
        public Task<Result<GroupMember>> AddMemberAsync(string groupUid, GroupMemberWrite member, CancellationToken cancellationToken = default)
        {
            return GetMembersClient(groupUid).CreateAsync(member, cancellationToken);
        }

        public Task<Result<GroupMember>> RemoveMemberAsync(string groupUid, string memberUid, CancellationToken cancellationToken = default)
        {
            // As in GetMemberAsync, a null memberUid throws before any request is made.
            return GetMembersClient(groupUid).RemoveAsync(memberUid.ToString(), cancellationToken);
        }
    }
}
