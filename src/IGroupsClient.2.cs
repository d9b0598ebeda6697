using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System;
using BrivaTix.Core.Api.Client.Model;
using System.Threading;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Groups add member operations scoped by groupUid on top of the ordinary group record CRUD.
    /// </summary>
    public interface IGroupsClient : ICrudClient<Group, GroupWrite>
    {
        /// <summary>
        /// Both uids are required, because a member record is addressed through its parent group.
        /// </summary>
        Task<Result<GroupMember>> GetMemberAsync(
            string groupUid,
            string memberUid,
            CancellationToken cancellationToken = default);

        Task<ResultList<GroupMember>> GetAllMembersAsync(
            string groupUid,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Same filter and paging rules as FindAsync, limited to one group's members; unlike
        /// FindAsync there is no free-text search.
        /// </summary>
        Task<ResultList<GroupMember>> FindMembersAsync(
            string groupUid,
            Expression<Func<GroupMember, bool>> filter,
            int? limit = default,
            int? offset = default,
            string sort = null,
            string fields = null,
            CancellationToken cancellationToken = default);

        Task<ResultList<GroupMember>> FindMembersAsync(
            string groupUid,
            string filter = null,
            int? limit = default,
            int? offset = default,
            string sort = null,
            string fields = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// GroupMemberWrite is the payload shape, and the created member is returned as read back
        /// from the service.
        /// </summary>
        Task<Result<GroupMember>> AddMemberAsync(
            string groupUid,
            GroupMemberWrite payload,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Member queries are always confined to the group named by groupUid.
        /// </summary>
        IQueryable<GroupMember> GetMembersQueryable(
            string groupUid,
            Expression<Func<GroupMember, bool>> filter = null);
    }
}
