using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaTix.Core.Api.Client.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrivaTix.Core.Api.Client.Tests
{
    public class QueryTranslationTests
    {
        [Fact]
        public async Task FindAsyncSendsTheTranslatedFilterAndPaging()
        {
            var factory = new RecordingFactory();
            var born = new DateTime(1990, 5, 1);

            // The negated less-than is expected to arrive as _gte, and the DateTime is sent as a
            // date only, e.g. 1990-05-01.
            await factory.NewClient().Persons.FindAsync(x => x.LastName == "Doe" && !(x.BirthDate < born),
                limit: 5, offset: 10, sort: "-lastName", fields: "uid,lastName", search: "jo");

            var request = factory.Requests.Single();
            // The request goes to the path of the client's own UrlPrefix.
            Assert.Equal(new PersonsClient().UrlPrefix, request.RequestUri.AbsolutePath);
            Assert.True(JToken.DeepEquals(
                JObject.Parse("{\"_and\": [ {\"lastName\": {\"_eq\": \"Doe\"}}, {\"birthDate\": {\"_gte\": \"1990-05-01\"}} ]}"),
                JObject.Parse(RecordingFactory.Param(request, "filter"))));
            Assert.Equal("5", RecordingFactory.Param(request, "limit"));
            Assert.Equal("10", RecordingFactory.Param(request, "offset"));
            Assert.Equal("-lastName", RecordingFactory.Param(request, "sort"));
            Assert.Equal("uid,lastName", RecordingFactory.Param(request, "fields"));
            Assert.Equal("jo", RecordingFactory.Param(request, "search"));
        }

        [Fact]
        public async Task QueryableChainBecomesRequestParametersAndProjects()
        {
            var factory = new RecordingFactory
            {
                Answer = r => "{\"data\": [ {\"firstName\": \"Jo\", \"birthDate\": \"1990-05-01T00:00:00\"} ], \"meta\": {\"total\": 1}}"
            };
            var names = new[] { "Doe", "Roe" };

            // Separate Where calls merge into one _and in call order; the captured array's
            // Contains becomes _in.
            var rows = await factory.NewClient().Persons.GetQueryable()
                .Where(x => names.Contains(x.LastName))
                .Where(x => x.FirstName.StartsWith("J"))
                .OrderBy(x => x.LastName)
                .ThenByDescending(x => x.BirthDate)
                .Skip(5)
                .Take(10)
                .Select(x => new { x.FirstName, Born = x.BirthDate })
                .ToListAsync();

            var request = factory.Requests.Single();
            Assert.True(JToken.DeepEquals(
                JObject.Parse("{\"_and\": [ {\"lastName\": {\"_in\": [\"Doe\", \"Roe\"]}}, {\"firstName\": {\"_starts_with\": \"J\"}} ]}"),
                JObject.Parse(RecordingFactory.Param(request, "filter"))));
            // Sort keys keep their call order; descending ones get a leading minus.
            Assert.Equal("lastName,-birthDate", RecordingFactory.Param(request, "sort"));
            Assert.Equal("5", RecordingFactory.Param(request, "offset"));
            Assert.Equal("10", RecordingFactory.Param(request, "limit"));
            // The alias is asked for by the field it reads.
            Assert.Equal("firstName,birthDate", RecordingFactory.Param(request, "fields"));
            // The row is built from the response, so the timestamped birthDate must parse back
            // into Born.
            Assert.Equal(new DateTime(1990, 5, 1), Assert.Single(rows).Born);
            Assert.Equal("Jo", rows[0].FirstName);
        }

        [Fact]
        public async Task IncludeExpandsAndCountReadsTheTotal()
        {
            var factory = new RecordingFactory { Answer = r => "{\"data\": [], \"meta\": {\"total\": 42}}" };
            var client = factory.NewClient();

            await client.Affiliations.GetQueryable().Include(x => x.Person).ToListAsync();
            var count = await client.Persons.GetQueryable(x => x.LastName == "Doe").CountAsync();
            // From here the body is a bare number, which the synchronous Count reads as its
            // result, while CountAsync above read meta.total.
            factory.Answer = r => "7";
            var counted = client.Persons.GetQueryable().Count(x => x.LastName == "Doe");

            Assert.Equal("person", RecordingFactory.Param(factory.Requests[0], "expand"));
            Assert.Equal("count", RecordingFactory.Param(factory.Requests[1], "aggregate"));
            Assert.NotNull(RecordingFactory.Param(factory.Requests[1], "filter"));
            Assert.Equal(42, count);
            // A predicate passed to Count yields the same filter as one passed to GetQueryable.
            Assert.Equal(RecordingFactory.Param(factory.Requests[1], "filter"), RecordingFactory.Param(factory.Requests[2], "filter"));
            Assert.Equal(7, counted);
        }

        [Fact]
        public async Task BooleanFieldsOfACallersOwnResourceBecomeFilters()
        {
            var factory = new RecordingFactory();
            // Built on an existing client's base so its requests reach the same recorder.
            var flags = new FlagsClient((HttpApiClientBase)factory.NewClient().Persons);
            var values = new[] { true };

            // A bare bool member is expected to become an equality test against true.
            await flags.FindAsync(x => x.Active && x.Name == "a");
            await flags.FindAsync(x => x.Active);
            await flags.GetQueryable(x => x.Active).Where(x => values.Contains(x.Active)).ToListAsync();

            var active = JObject.Parse("{\"active\": {\"_eq\": true}}");
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"_and\": [ " + active + ", {\"name\": {\"_eq\": \"a\"}} ]}"),
                JObject.Parse(RecordingFactory.Param(factory.Requests[0], "filter"))));
            Assert.True(JToken.DeepEquals(active, JObject.Parse(RecordingFactory.Param(factory.Requests[1], "filter"))));
            // The GetQueryable predicate comes first in the _and, then the Where.
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"_and\": [ " + active + ", {\"active\": {\"_in\": [true]}} ]}"),
                JObject.Parse(RecordingFactory.Param(factory.Requests[2], "filter"))));
        }

        public class Flagged
        {
            public string Name { get; set; }
            public bool Active { get; set; }
        }

        class FlagsClient : CrudApiClient<Flagged, Flagged>
        {
            public FlagsClient(HttpApiClientBase client) : base(client) { }
            public override string UrlPrefix => "/flags";
        }

        [Fact]
        public async Task UnsupportedQueriesThrowBeforeAnyRequest()
        {
            var factory = new RecordingFactory();
            var persons = factory.NewClient().Persons;

            // Selecting a single member rather than an object throws, and the message names that
            // member.
            var scalar = await Assert.ThrowsAsync<Exception>(() => persons.GetQueryable().Select(x => x.FirstName).ToListAsync());
            Assert.Contains(nameof(Person.FirstName), scalar.Message);
            await Assert.ThrowsAsync<NotImplementedException>(() => persons.FindAsync(x => x.PersonID % 2 == 0));
            // Neither failure may have sent anything.
            Assert.Empty(factory.Requests);
        }

        [Fact]
        public async Task BatchedListingStopsAtTheTotal()
        {
            // The stub serves the offset/limit slice and treats a missing offset as 0. At 1001
            // rows, the listing must stop once the total is reached.
            const int total = 1001;
            var factory = new RecordingFactory
            {
                Answer = r =>
                {
                    int offset = int.Parse(RecordingFactory.Param(r, "offset") ?? "0");
                    int limit = int.Parse(RecordingFactory.Param(r, "limit"));
                    var items = Enumerable.Range(offset, Math.Max(0, Math.Min(limit, total - offset)))
                        .Select(i => "{\"personID\": " + i + "}");
                    return "{\"data\": [" + string.Join(",", items) + "], \"meta\": {\"total\": " + total + "}}";
                }
            };

            var all = await factory.NewClient().Persons.GetAllAsync();

            Assert.Equal(2, factory.Requests.Count);
            Assert.Equal(total, all.Data.Count);
            Assert.Equal(total, all.Meta.Total);
            // The last id being 1000 shows the pages were joined in order with no gap or overlap.
            Assert.Equal(total - 1, all.Data.Last().PersonID);
        }

        [Fact]
        public async Task UpdateAndRemoveGoToThePrefixAndUid()
        {
            // An empty data object gives both calls a response that parses.
            var factory = new RecordingFactory { Answer = r => "{\"data\": {}}" };
            var persons = factory.NewClient().Persons;
            var uid = Guid.NewGuid().ToString();
            var path = ((PersonsClient)persons).UrlPrefix + "/" + uid;

            await persons.UpdateAsync(uid, new PersonWrite { FirstName = "Jo" });
            // ICrudClient has no RemoveAsync: a caller reaches it on the concrete client.
            await ((PersonsClient)persons).RemoveAsync(uid);

            Assert.Equal("PATCH", factory.Requests[0].Method.Method);
            Assert.Equal(path, factory.Requests[0].RequestUri.AbsolutePath);
            // Only what was set is sent.
            Assert.Equal("{\"firstName\":\"Jo\"}", factory.Bodies[0]);
            Assert.Equal("DELETE", factory.Requests[1].Method.Method);
            Assert.Equal(path, factory.Requests[1].RequestUri.AbsolutePath);
        }
    }
}
