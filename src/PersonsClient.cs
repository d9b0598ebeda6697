/*
 * CRUD client for persons under the versioned persons prefix, plus a lookup that maps a person
 * GUID to an integer id.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class PersonsClient : CrudApiClient<Person, PersonWrite>, IPersonsClient
    {
        public override string UrlPrefix { get => "/v2/persons"; }
        public PersonsClient() : base() { }
        public PersonsClient(HttpApiClientBase client) : base(client) { }
        public PersonsClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }

        public async Task<int> LookupPersonIdAsync(Guid PersonUid)
        {
            // The interpolated Guid uses its default hyphenated format, and only Data of the
            // Result<int> is returned.
            var result = await this.GetAsync<Result<int>>($"/personID/{PersonUid}");
            return result.Data;
        }
    }
}
