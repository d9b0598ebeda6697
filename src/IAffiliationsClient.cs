/*
 * Typed CRUD contract for affiliations with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IAffiliationsClient : ICrudClient<Affiliation, AffiliationWrite>
    {
    }
}
