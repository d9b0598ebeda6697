/*
 * Typed CRUD contract for relations with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IRelationsClient : ICrudClient<Relation, RelationWrite>
    {
    }
}
