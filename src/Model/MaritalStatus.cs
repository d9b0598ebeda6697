/*
 * Marital status values serialized by their EnumMember strings, which match the member names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MaritalStatus
    {
        [EnumMember(Value = "Single")]
        Single = 1,
        [EnumMember(Value = "Married")]
        Married = 2,
        [EnumMember(Value = "Widowed")]
        Widowed = 3,
        [EnumMember(Value = "Separated")]
        Separated = 4,
        [EnumMember(Value = "SingleParent")]
        SingleParent = 5,
        /// <summary>
        /// Unknown is 6, so a zero value from an unset field maps to no member.
        /// </summary>
        [EnumMember(Value = "Unknown")]
        Unknown = 6,
    }
}
