using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Person records add a lookup from the public Guid uid to an integer id.
    /// </summary>
    public interface IPersonsClient : ICrudClient<Person, PersonWrite>
    {
        /// <summary>
        /// Takes the person's Guid and returns its integer id, for calls that need the numeric key.
        /// </summary>
        Task<int> LookupPersonIdAsync(Guid personUid);
    }
}
