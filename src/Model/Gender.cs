/*
 * Gender values serialized as their names; Unknown is 3, so an unset value of 0 is not Unknown.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Gender
    {
        [EnumMember(Value = "Male")]
        Male = 1,
        [EnumMember(Value = "Female")]
        Female = 2,
        [EnumMember(Value = "Unknown")]
        Unknown = 3,
    }
}
