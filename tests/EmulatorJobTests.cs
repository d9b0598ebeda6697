using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrivaTix.Core.Api.Client.Tests
{
    /// <summary>
    /// One test a job, through CoreApiClient against the emulator and its seed data.
    /// </summary>
    [Collection("emulator")]
    public class EmulatorJobTests
    {
        /// <summary>
        /// A fresh client for every test, because xUnit makes a new instance of the class for each
        /// test.
        /// </summary>
        readonly CoreApiClient _client = EmulatorFixture.NewClient();

        /// <summary>
        /// Gives null when no person has that first name.
        /// </summary>
        Task<Person> PersonNamed(string firstName) =>
            _client.Persons.GetQueryable(x => x.FirstName == firstName).FirstOrDefaultAsync();

        [Fact]
        public async Task ConnectFetchesTheTokenOnceAndReusesIt()
        {
            var tokenRequests = 0;
            // Counts only requests to the token path; API requests pass through uncounted.
            var factory = new CountingFactory(request => { if (request.RequestUri.AbsolutePath == "/token") tokenRequests++; });
            var options = EmulatorFixture.Options(clientId: "connect-test");

            // Both clients share the options and the factory, so a single token request across
            // them shows that the token is reused between clients.
            var first = await new CoreApiClient(options, factory).Persons.GetAllAsync();
            await new CoreApiClient(options, factory).Countries.GetAllAsync();
            // Clients built without a factory reuse pooled connections.
            for (int i = 0; i < 20; i++)
                await EmulatorFixture.NewClient().Countries.FindAsync(limit: 1);
            // Counts established connections to the API port on the whole machine; fewer than 10
            // after 20 fresh clients means connections are pooled rather than opened per client.
            var apiPort = new Uri(DefaultEnvironmentConfig.GetApiBasePath(CoreApiEnvironment.Emulator)).Port;
            var open = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == apiPort && c.State == TcpState.Established);

            Assert.True(first.Data.Count > 1);
            Assert.Equal(1, tokenRequests);
            Assert.True(open < 10, $"{open} connections open to the API");
        }

        [Fact]
        public async Task GetAsyncReturnsOneRecordOnEachResourceClient()
        {
            async Task AssertGetsFirst<TRead, TWrite>(ICrudClient<TRead, TWrite> resource, Func<TRead, Guid> uid)
            {
                // limit 1 with Single also checks that the limit is applied.
                var first = (await resource.FindAsync(limit: 1)).Data.Single();
                var got = await resource.GetAsync(uid(first).ToString());
                Assert.Equal(uid(first), uid(got.Data));
            }

            await AssertGetsFirst(_client.Persons, x => x.Uid);
            await AssertGetsFirst(_client.Countries, x => x.Uid);
            await AssertGetsFirst(_client.Orgs, x => x.Uid);
            await AssertGetsFirst(_client.Affiliations, x => x.Uid);
            await AssertGetsFirst(_client.Consents, x => x.Uid);
            await AssertGetsFirst(_client.Relations, x => x.Uid);
            await AssertGetsFirst(_client.Roles, x => x.Uid);
            await AssertGetsFirst(_client.RoleAssignments, x => x.Uid);
            await AssertGetsFirst(_client.Groups, x => x.Uid);
        }

        [Fact]
        public async Task GetAllAsyncListsEveryRecordWithItsTotal()
        {
            var countries = await _client.Countries.GetAllAsync();

            Assert.True(countries.Data.Count > 1);
            Assert.Equal(countries.Data.Count, countries.Meta.Total);
            Assert.All(countries.Data, c => Assert.NotNull(c.Iso2Code));
        }

        [Fact]
        public async Task FindAsyncFiltersSortsPagesAndTrims()
        {
            // Sorted on the client side to give the expected order for the "-birthDate" sort
            // below.
            var all = (await _client.Persons.GetAllAsync()).Data.OrderByDescending(x => x.BirthDate).ToList();

            // The expected page is taken from all persons, so this passes only while every listed
            // person was born after 1900 and has an "@" in some text field. With offset 1 and
            // limit 2, the page is the 2nd and 3rd entries of that list.
            var page = await _client.Persons.FindAsync(x => x.BirthDate > new DateTime(1900, 1, 1),
                limit: 2, offset: 1, sort: "-birthDate", fields: "uid,birthDate", search: "@");
            var orgs = (await _client.Orgs.GetAllAsync()).Data;
            var kinds = new[] { OrgType.Church, OrgType.Org };
            var churches = await _client.Orgs.FindAsync(x => x.Type == OrgType.Church);
            var ofKinds = await _client.Orgs.FindAsync(x => kinds.Contains(x.Type));
            // One above the lowest id, so ">=" leaves out exactly that person; the count check
            // below assumes person ids are unique.
            long fromId = all.Min(x => x.PersonID) + 1;
            var fromIdOn = await _client.Persons.FindAsync(x => x.PersonID >= fromId);
            // Needs the first person in the list to have a first name of at least two characters.
            var prefix = all[0].FirstName.Substring(0, 2);
            var prefixed = await _client.Persons.FindAsync(x => x.FirstName.StartsWith(prefix));

            Assert.Equal(all.Count, page.Meta.Total);
            Assert.Equal(all.Skip(1).Take(2).Select(x => x.Uid), page.Data.Select(x => x.Uid));
            Assert.All(page.Data, x => Assert.Null(x.FirstName));
            Assert.True(churches.Data.Count > 1);
            Assert.Equal(orgs.Where(x => x.Type == OrgType.Church).Select(x => x.Uid), churches.Data.Select(x => x.Uid));
            Assert.Equal(orgs.Where(x => kinds.Contains(x.Type)).Select(x => x.Uid), ofKinds.Data.Select(x => x.Uid));
            Assert.Equal(all.Count - 1, fromIdOn.Data.Count);
            Assert.Equal(all.Where(x => x.FirstName.StartsWith(prefix)).Select(x => x.Uid).OrderBy(u => u), prefixed.Data.Select(x => x.Uid).OrderBy(u => u));
        }

        [Fact]
        public async Task FindAsyncTakesAFilterString()
        {
            var found = await _client.Persons.FindAsync("{\"_or\": [ {\"personID\": {\"_lte\": 1001}}, {\"gender\": {\"_eq\": \"Female\"}} ]}");

            Assert.True(found.Data.Count > 1);
            Assert.All(found.Data, x => Assert.True(x.PersonID <= 1001 || x.Gender == Gender.Female));
        }

        [Fact]
        public async Task QueryableRunsOnTheService()
        {
            var persons = _client.Persons;
            var byId = persons.GetQueryable().OrderBy(x => x.PersonID).ToList();
            // Index 1 needs at least three persons, which is asserted below.
            var sample = byId[1];
            var untyped = new List<Person>();
            // Enumerates through the non-generic IEnumerable, which must give the same order as
            // the typed ToList.
            foreach (object o in (IEnumerable)persons.GetQueryable().OrderBy(x => x.PersonID))
                untyped.Add((Person)o);

            var projected = await persons.GetQueryable()
                .Where(x => x.LastName == sample.LastName)
                .Where(x => x.BirthDate > new DateTime(1900, 1, 1))
                .OrderBy(x => x.LastName)
                .ThenByDescending(x => x.FirstName)
                .Select(x => new { x.FirstName, Born = x.BirthDate })
                .ToListAsync();
            var page = await persons.GetQueryable().OrderBy(x => x.LastName).ThenBy(x => x.PersonID).Skip(1).Take(2).FetchAsync();
            var first = await persons.GetQueryable(x => x.PersonID == sample.PersonID).FirstOrDefaultAsync();
            var count = await persons.GetQueryable(x => x.LastName == sample.LastName).CountAsync();
            var withOrgs = await _client.Affiliations.GetQueryable().Include(x => x.Org).ToListAsync();
            var names = new List<string> { byId[0].FirstName, sample.FirstName };
            var named = persons.GetQueryable(x => names.Contains(x.FirstName)).ToList();
            var everyone = persons.GetQueryable();
            var raw = (JObject)everyone.Provider.Execute(everyone.Expression);

            Assert.True(byId.Count > 2);
            Assert.Equal(byId.Select(x => x.Uid), untyped.Select(x => x.Uid));
            Assert.True(projected.Count > 1);
            // Compares with ordinal order, because the emulator sorts text with CompareOrdinal; a
            // culture comparer could order some names differently.
            Assert.Equal(projected.Select(x => x.FirstName).OrderByDescending(n => n, StringComparer.Ordinal), projected.Select(x => x.FirstName));
            Assert.Contains(projected, x => x.FirstName == sample.FirstName && x.Born == sample.BirthDate);
            Assert.Equal(byId.OrderBy(x => x.LastName, StringComparer.Ordinal).ThenBy(x => x.PersonID).Skip(1).Take(2).Select(x => x.Uid), page.Data.Select(x => x.Uid));
            Assert.Equal(byId.Count, page.Meta.Total);
            Assert.Equal(sample.Uid, first.Uid);
            Assert.Equal(projected.Count, count);
            Assert.All(withOrgs, x => Assert.Equal(x.OrgUid, x.Org.Uid));
            Assert.Equal(byId.Where(x => names.Contains(x.FirstName)).Select(x => x.Uid).OrderBy(u => u), named.Select(x => x.Uid).OrderBy(u => u));
            Assert.Equal(byId.Count, (int)raw["meta"]["total"]);
            // A ResultList built from data alone reports a total of 0, not the number of items.
            Assert.Equal(0, new ResultList<Person>(page.Data).Meta.Total);
        }

        [Fact]
        public async Task CreateUpdateAndRemoveAPerson()
        {
            var persons = _client.Persons;

            var created = (await persons.CreateAsync(new PersonWrite { FirstName = "New", LastName = "Person", Gender = Gender.Unknown })).Data;
            var updated = (await persons.UpdateAsync(created.Uid.ToString(), new PersonWrite { FirstName = "Renamed" })).Data;
            var read = (await persons.GetAsync(created.Uid.ToString())).Data;
            // RemoveAsync is called through the PersonsClient type, not through the Persons
            // property's type.
            var removed = (await ((PersonsClient)persons).RemoveAsync(created.Uid.ToString())).Data;

            Assert.NotEqual(Guid.Empty, created.Uid);
            Assert.True(created.PersonID > 0);
            Assert.Equal("Renamed", updated.FirstName);
            // The update sent only FirstName, so LastName and Gender keep the values from create.
            Assert.Equal("Person", read.LastName);
            Assert.Equal(Gender.Unknown, read.Gender);
            Assert.Equal(created.Uid, removed.Uid);
            var gone = await Assert.ThrowsAsync<ApiRequestException>(() => persons.GetAsync(created.Uid.ToString()));
            Assert.Equal(ApiResponseErrorCode.NotFound, gone.Error.Code);
        }

        [Fact]
        public async Task GroupMembersAreAddedFoundAndRemoved()
        {
            var groups = _client.Groups;
            var group = (await groups.GetAllAsync()).Data.First();
            var groupUid = group.Uid.ToString();
            var before = (await groups.GetAllMembersAsync(groupUid)).Data;
            // Picks a person who is not yet a member; First throws if every person already is.
            var newcomer = (await _client.Persons.GetAllAsync()).Data.First(p => before.All(m => m.PersonUid != p.Uid));

            var added = (await groups.AddMemberAsync(groupUid, new GroupMemberWrite { PersonUid = newcomer.Uid })).Data;
            var got = (await groups.GetMemberAsync(groupUid, added.Uid.ToString())).Data;
            var all = (await groups.GetAllMembersAsync(groupUid)).Data;
            var others = (await groups.FindMembersAsync(groupUid, m => m.PersonUid != newcomer.Uid)).Data;
            var expanded = await groups.GetMembersQueryable(groupUid).Include(m => m.Person).ToListAsync();
            await groups.RemoveMemberAsync(groupUid, added.Uid.ToString());
            var after = (await groups.GetAllMembersAsync(groupUid)).Data;

            Assert.Equal(group.Uid, added.GroupUid);
            Assert.Equal(newcomer.Uid, got.PersonUid);
            Assert.Equal(before.Count + 1, all.Count);
            // Equal in order as well as in content, so this relies on members listing in the order
            // they were added.
            Assert.Equal(before.Select(m => m.Uid), others.Select(m => m.Uid));
            Assert.True(expanded.Count > 1);
            Assert.All(expanded, m => Assert.Equal(m.PersonUid, m.Person.Uid));
            Assert.Equal(before.Select(m => m.Uid), after.Select(m => m.Uid));
        }

        [Fact]
        public async Task LookupPersonIdGivesTheNumericId()
        {
            // The seed must hold a person named Ola; otherwise person is null and the next line
            // throws.
            var person = await PersonNamed("Ola");

            Assert.Equal(person.PersonID, await _client.Persons.LookupPersonIdAsync(person.Uid));
        }

        [Fact]
        public async Task UsingScopeAndQueryOptionsReachEveryResourceClient()
        {
            var client = new CoreApiClient(EmulatorFixture.Options(scopes: new[] { CoreApiScope.PersonsRead }));
            // Default options leave out persons without a church affiliation, so this is the
            // smaller total.
            var churchOnly = (await client.Persons.GetAllAsync()).Meta.Total;
            // The token carries only the persons read scope, so orgs are refused with 403.
            var denied = await Assert.ThrowsAsync<ApiRequestException>(() => client.Orgs.GetAllAsync());

            client.UsingScope(CoreApiScope.PersonsRead, CoreApiScope.OrgsRead);
            var activeOrgs = (await client.Orgs.GetAllAsync()).Meta.Total;
            client.UsingQueryOptions(new CoreApiQueryOptions { IncludePersonsWithoutChurchAffiliation = true });
            var everyone = (await client.Persons.GetAllAsync()).Meta.Total;
            // The second UsingQueryOptions must keep IncludePersonsWithoutChurchAffiliation from
            // the first; stillEveryone checks that.
            client.UsingQueryOptions(o => o.IncludeInactive = new[] { CoreApiActiveEntity.Orgs });
            var allOrgs = (await client.Orgs.GetAllAsync()).Meta.Total;
            var stillEveryone = (await client.Persons.GetAllAsync()).Meta.Total;

            Assert.Equal(403, denied.StatusCode);
            Assert.Equal(ApiResponseErrorCode.MissingScopes, denied.Error.Code);
            Assert.True(everyone > churchOnly);
            Assert.True(allOrgs > activeOrgs);
            Assert.Equal(everyone, stillEveryone);
        }

        [Fact]
        public async Task RefreshTestDataRestoresTheSeed()
        {
            var countries = (await _client.Countries.GetAllAsync()).Data;
            // Changes shared emulator state; the refresh below must restore it, or later tests
            // would see one country fewer.
            await ((CountriesClient)_client.Countries).RemoveAsync(countries[0].Uid.ToString());

            Assert.True(await _client.RefreshTestData());
            Assert.Equal(countries.Select(c => c.Uid), (await _client.Countries.GetAllAsync()).Data.Select(c => c.Uid));
        }

        [Fact]
        public async Task ServiceInstallerResolvesWorkingClients()
        {
            using var services = new ServiceCollection().ConfigureCoreApiClient(EmulatorFixture.Options()).BuildServiceProvider();

            var persons = await services.GetRequiredService<IPersonsClient>().GetAllAsync();
            var orgs = await services.GetRequiredService<ICoreApiClient>().Orgs.GetAllAsync();
            var groups = await services.GetRequiredService<IGroupsClient>().GetAllAsync();

            Assert.True(persons.Data.Count > 1);
            Assert.True(orgs.Data.Count > 1);
            Assert.True(groups.Data.Count > 1);
            Assert.NotNull(services.GetRequiredService<IRolesClient>());
            Assert.NotNull(services.GetRequiredService<IRoleAssignmentsClient>());
        }

        /// <summary>
        /// Real HTTP clients that report each request they send.
        /// </summary>
        class CountingFactory : DelegatingHandler, IHttpClientFactory
        {
            readonly Action<HttpRequestMessage> _seen;

            /// <summary>
            /// The inner HttpClientHandler sends the requests for real after each one is reported.
            /// </summary>
            public CountingFactory(Action<HttpRequestMessage> seen) : base(new HttpClientHandler()) => _seen = seen;

            /// <summary>
            /// disposeHandler false lets every client share this one handler without one client's
            /// disposal closing it for the others.
            /// </summary>
            public HttpClient CreateClient(string name) => new HttpClient(this, false);

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                _seen(request);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
