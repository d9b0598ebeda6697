/*
 * Kinds of affiliation, sent in JSON as their EnumMember strings; numbering starts at 1, so the
 * default value 0 names no member.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum AffiliationType
    {
        [EnumMember(Value = "Member")]
        Member = 1,
        [EnumMember(Value = "Affiliate")]
        Affiliate = 2,
        [EnumMember(Value = "Participant")]
        Participant = 3
    }
}
