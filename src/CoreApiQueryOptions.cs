/*
 * Holds the query options that CoreApiClient passes to the shared HTTP client, and the
 * CoreApiScope value type that names OAuth scopes. A CoreApiScope converts implicitly to and from
 * a plain string. That lets the predefined constants be written as string literals, lets a scope
 * be passed wherever a string is expected, and lets a scope list be space-joined into the default
 * scope.
 */
using BrivaTix.Core.Api.Client.Model;

namespace BrivaTix.Core.Api.Client
{
    public class CoreApiQueryOptions
    {
        public bool IncludePersonsWithoutChurchAffiliation { get; set; }
        /// <summary>
        /// Defaults to an empty array, so the property is null only when a caller assigns null.
        /// </summary>
        public CoreApiActiveEntity[] IncludeInactive { get; set; } = new CoreApiActiveEntity[0];

        /// <summary>
        /// Shallow copy: the boolean is copied, but the IncludeInactive array reference is shared,
        /// so changing an element in one copy changes it in the other.
        /// </summary>
        public CoreApiQueryOptions Clone() => new CoreApiQueryOptions
        {
            IncludePersonsWithoutChurchAffiliation = IncludePersonsWithoutChurchAffiliation,
            IncludeInactive = IncludeInactive
        };
    }

    /// <summary>
    /// Because this is a struct, default(CoreApiScope) has a null Value and its ToString returns
    /// null.
    /// </summary>
    public struct CoreApiScope 
    { 
        public string Value { get; set; }

        public override string ToString() => Value;
        public static implicit operator string(CoreApiScope scope) => scope.Value;
        /// <summary>
        /// Lets a raw string such as "persons#read" stand where a CoreApiScope is expected; the
        /// constants below are initialized this way.
        /// </summary>
        public static implicit operator CoreApiScope(string value) => new CoreApiScope { Value = value };

        /// <summary>
        /// Each name follows a resource#read or resource#write pattern, and a dotted prefix such as
        /// persons.email narrows it to one field or sub-resource.
        /// </summary>
        public readonly static CoreApiScope PersonsRead = "persons#read";
        public readonly static CoreApiScope PersonsWrite = "persons#write";
        public readonly static CoreApiScope PersonsNameRead = "persons.name#read";
        public readonly static CoreApiScope PersonsBirthDateRead = "persons.birth_date#read";
        public readonly static CoreApiScope PersonsDeceasedDateRead = "persons.deceased_date#read";
        public readonly static CoreApiScope PersonsGenderRead = "persons.gender#read";
        public readonly static CoreApiScope PersonsEmailRead = "persons.email#read";
        public readonly static CoreApiScope PersonsPhoneRead = "persons.phone#read";
        public readonly static CoreApiScope PersonsPreferencesRead = "persons.preferences#read";
        public readonly static CoreApiScope PersonsAddressRead = "persons.address#read";
        public readonly static CoreApiScope PersonsNationalIdsRead = "persons.national_ids#read";
        public readonly static CoreApiScope PersonsPersonIdRead = "persons.person_id#read";

        public readonly static CoreApiScope CountriesRead = "countries#read";
        public readonly static CoreApiScope CountriesWrite = "countries#write";

        public readonly static CoreApiScope OrgsRead = "orgs#read";
        public readonly static CoreApiScope OrgsWrite = "orgs#write";

        /// <summary>
        /// Affiliation, consent, relation and role-assignment scopes sit under the persons prefix,
        /// unlike the country, org, role and group scopes.
        /// </summary>
        public readonly static CoreApiScope AffiliationsRead = "persons.affiliations#read";
        public readonly static CoreApiScope AffiliationsWrite = "persons.affiliations#write";
        public readonly static CoreApiScope ConsentsRead = "persons.consents#read";
        public readonly static CoreApiScope ConsentsWrite = "persons.consents#write";
        public readonly static CoreApiScope RelationsRead = "persons.relations#read";
        public readonly static CoreApiScope RelationsWrite = "persons.relations#write";
        public readonly static CoreApiScope RoleAssignmentsRead = "persons.role_assignments#read";
        public readonly static CoreApiScope RoleAssignmentsWrite = "persons.role_assignments#write";

        public readonly static CoreApiScope RolesRead = "roles#read";
        public readonly static CoreApiScope RolesWrite = "roles#write";

        public readonly static CoreApiScope GroupsRead = "groups#read";
        public readonly static CoreApiScope GroupsWrite = "groups#write";
    }
}
