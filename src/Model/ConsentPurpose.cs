/*
 * Purposes a consent can cover, written to JSON as the strings DataSharing and Tracking.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ConsentPurpose
    {
        [EnumMember(Value = "DataSharing")]
        DataSharing = 1,
        [EnumMember(Value = "Tracking")]
        Tracking = 2,
    }
}
