/*
 * CRUD client for country records, typed as Country for reads and CountryWrite for writes, with
 * all request logic in the generic base.
 */
using System.Net.Http;
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class CountriesClient : CrudApiClient<Country, CountryWrite>, ICountriesClient
    {
        public CountriesClient() : base() { }
        /// <summary>
        /// CoreApiClient builds it this way so that it shares the one HttpApiClientBase.
        /// </summary>
        public CountriesClient(HttpApiClientBase client) : base(client) { }
        public CountriesClient(HttpApiClientOptions options, OAuthOptions oauth, IHttpClientFactory clientFactory) : base(options, oauth, clientFactory) { }
        public override string UrlPrefix { get => "countries"; }
    }
}
