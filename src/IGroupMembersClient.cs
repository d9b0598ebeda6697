/*
 * Typed CRUD contract for group members with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IGroupMembersClient : ICrudClient<GroupMember, GroupMemberWrite>
    {
    }
}
