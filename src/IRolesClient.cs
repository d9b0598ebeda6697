/*
 * Typed CRUD contract for roles with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IRolesClient : ICrudClient<Role, RoleWrite>
    {
    }
}
