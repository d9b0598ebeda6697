/*
 * Typed CRUD contract for countries with no members of its own.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface ICountriesClient : ICrudClient<Country, CountryWrite>
    {
    }
}
