/*
 * Typed CRUD contract for consents with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IConsentsClient : ICrudClient<Consent, ConsentWrite>
    {
    }
}
