// Uses the client library against the Core API emulator (dotnet run --project stubs/CoreApiEmulator).
using System;
using System.Linq;
using BrivaTix.Core.Api.Client;
using BrivaTix.Core.Api.Client.Model;

// Each call below needs a read or write scope for its resource, and these four cover persons and
// groups, the only resources this example uses.
var client = new CoreApiClient(new CoreApiOptions
{
    Environment = CoreApiEnvironment.Emulator,
    ClientId = "example",
    ClientSecret = "example-secret",
    Scopes = new[] { CoreApiScope.PersonsRead, CoreApiScope.PersonsWrite, CoreApiScope.GroupsRead, CoreApiScope.GroupsWrite }
});
await client.RefreshTestData();

var born = new DateTime(1981, 1, 1);
// The Where, OrderBy and Select go out in one request as its filter, sort and fields, and the
// projection then runs on each fetched record. Against the emulator, a person with no birth date
// never passes the filter.
var persons = await client.Persons.GetQueryable()
    .Where(x => x.BirthDate > born)
    .OrderBy(x => x.LastName)
    .Select(x => new { x.FirstName, x.LastName, x.BirthDate })
    .ToListAsync();
foreach (var p in persons)
    Console.WriteLine($"Found: {p.FirstName} {p.LastName}, born {p.BirthDate:yyyy-MM-dd}");
Console.WriteLine($"Count: {await client.Persons.GetQueryable(x => x.BirthDate > born).CountAsync()}");

// Only the first and last name are sent. The emulator adds a new uid and sets personID one above
// the highest existing one, so 5 becomes 6.
var created = (await client.Persons.CreateAsync(new PersonWrite { FirstName = "Anna", LastName = "Larsen" })).Data;
Console.WriteLine($"Created: {created.FirstName} {created.LastName}, personID {created.PersonID}");
// The update sends only LastName, so FirstName stays Anna and the output is "Anna Lund".
var updated = (await client.Persons.UpdateAsync(created.Uid.ToString(), new PersonWrite { LastName = "Lund" })).Data;
Console.WriteLine($"Updated: {updated.FirstName} {updated.LastName}");

// First throws if no group exists.
var group = (await client.Groups.GetAllAsync()).Data.First();
await client.Groups.AddMemberAsync(group.Uid.ToString(), new GroupMemberWrite { PersonUid = created.Uid });
// Without Include, each member's Person stays null and the Select below would throw.
var members = await client.Groups.GetMembersQueryable(group.Uid.ToString()).Include(m => m.Person).ToListAsync();
Console.WriteLine($"Members of {group.Name}: {string.Join(", ", members.Select(m => m.Person.FirstName + " " + m.Person.LastName))}");

try
{
    // A fresh Guid matches no record, so the emulator answers 404 with the code not-found.
    await client.Persons.GetAsync(Guid.NewGuid().ToString());
}
catch (ApiRequestException e)
{
    Console.WriteLine($"Unknown uid: {e.StatusCode} {e.Error.Code}");
}
