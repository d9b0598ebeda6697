/*
 * Contract for the groups client: the standard group CRUD plus member operations. Each member
 * operation takes the group id first, then the usual get, find, queryable, add and remove
 * arguments.
 */
using System;
using System.Linq.Expressions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IGroupsClient : ICrudClient<Group, GroupWrite>
    {
        Task<Result<GroupMember>> GetMemberAsync(string groupUid, string memberUid, CancellationToken cancellationToken = default);
        Task<ResultList<GroupMember>> GetAllMembersAsync(string groupUid, CancellationToken cancellationToken = default);
        /// <summary>
        /// Find overloads differ only in taking the filter as an expression or as a string; the
        /// string filter is optional.
        /// </summary>
        Task<ResultList<GroupMember>> FindMembersAsync(string groupUid, Expression<Func<GroupMember, bool>> filter, int? limit = null, int? offset = null, string sort = null, string fields = null, CancellationToken cancellationToken = default);
        Task<ResultList<GroupMember>> FindMembersAsync(string groupUid, string filter = null, int? limit = null, int? offset = null, string sort = null, string fields = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a queryable over a single group's members, optionally pre-filtered.
        /// </summary>
        IQueryable<GroupMember> GetMembersQueryable(string groupUid, Expression<Func<GroupMember, bool>> filter = null);
        Task<Result<GroupMember>> AddMemberAsync(string groupUid, GroupMemberWrite member, CancellationToken cancellationToken = default);
        Task<Result<GroupMember>> RemoveMemberAsync(string groupUid, string memberUid, CancellationToken cancellationToken = default);
    }
}
