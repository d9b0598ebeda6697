/*
 * Role scope values Global and Org, carried in JSON as those strings rather than 1 and 2.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RoleScope
    {
        [EnumMember(Value = "Global")]
        Global = 1,
        [EnumMember(Value = "Org")]
        Org = 2
    }
}
