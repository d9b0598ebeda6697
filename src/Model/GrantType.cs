/*
 * Access grant levels written to JSON as their names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum GrantType
    {
        [EnumMember(Value = "Default")]
        Default = 1,
        [EnumMember(Value = "View")]
        View = 2,
        [EnumMember(Value = "Administrate")]
        Administrate = 3,
        [EnumMember(Value = "Represent")]
        Represent = 4,
        /// <summary>
        /// None is 5, not 0, so a default GrantType field does not equal None.
        /// </summary>
        [EnumMember(Value = "None")]
        None = 5
    }
}
