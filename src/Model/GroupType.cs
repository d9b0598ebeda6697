/*
 * Whether a group is Static or Dynamic, carried in JSON as those exact strings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum GroupType
    {
        [EnumMember(Value = "Static")]
        Static = 1,
        [EnumMember(Value = "Dynamic")]
        Dynamic = 2
    }
}
