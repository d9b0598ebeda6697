/*
 * Search visibility levels serialized as Global, District or Hidden; the default value 0 matches
 * none of them.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum SearchVisibility
    {
        [EnumMember(Value = "Global")]
        Global = 1,
        [EnumMember(Value = "District")]
        District = 2,
        [EnumMember(Value = "Hidden")]
        Hidden = 3,
    }
}
