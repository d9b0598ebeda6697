/*
 * Typed CRUD contract for persons that also maps a person GUID to an integer id.
 */
using System;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public interface IPersonsClient : ICrudClient<Person, PersonWrite>
    {
        Task<int> LookupPersonIdAsync(Guid PersonUid);
    }
}
