/*
 * Whether an org is active, serialized as the strings Active or Inactive rather than 1 or 2.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum OrgActiveStatus
    {
        [EnumMember(Value = "Active")]
        Active = 1,
        [EnumMember(Value = "Inactive")]
        Inactive = 2
    }
}
