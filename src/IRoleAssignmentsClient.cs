/*
 * Typed CRUD contract for role assignments with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IRoleAssignmentsClient : ICrudClient<RoleAssignment, RoleAssignmentWrite>
    {
    }
}
