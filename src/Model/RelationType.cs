/*
 * Relation kinds named with an Of suffix and serialized as their names; ChildOf is 1 and
 * ContactDependentOf is 5.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RelationType
    {
        [EnumMember(Value = "ChildOf")]
        ChildOf = 1,
        /// <summary>
        /// Here 2 is SpouseOf, but 2 is Parent in PersonRelationType.
        /// </summary>
        [EnumMember(Value = "SpouseOf")]
        SpouseOf = 2,
        [EnumMember(Value = "LegalDependentOf")]
        LegalDependentOf = 3,
        [EnumMember(Value = "FosterChildOf")]
        FosterChildOf = 4,
        [EnumMember(Value = "ContactDependentOf")]
        ContactDependentOf = 5,
    }
}
