/*
 * Typed CRUD contract for orgs with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IOrgsClient : ICrudClient<Org, OrgWrite>
    {
    }
}
