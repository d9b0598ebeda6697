/*
 * Lists entity kinds, written to JSON as camel-cased names, so RoleAssignments becomes
 * roleAssignments.
 */
using Newtonsoft.Json;

namespace BrivaTix.Core.Api.Client
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public enum CoreApiActiveEntity
    {
        Affiliations,
        Consents,
        RoleAssignments,
        Relations,
        Orgs,
    }
}
