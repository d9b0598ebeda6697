/*
 * Org categories written to JSON as Church, Club or Org instead of their numbers 1 to 3.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum OrgType
    {
        [EnumMember(Value = "Church")]
        Church = 1,
        [EnumMember(Value = "Club")]
        Club = 2,
        [EnumMember(Value = "Org")]
        Org = 3
    }
}
