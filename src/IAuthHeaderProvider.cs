/*
 * Supplies an HTTP authentication header asynchronously for any number of requested scopes,
 * including none.
 */
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BrivaTix.Core.Api.Client
{
    public interface IAuthHeaderProvider
    {
        Task<AuthenticationHeaderValue> GetAuthHeaderAsync(params string[] scopes);
    }
}
