/*
 * Lists relation roles between people, each written to JSON under its EnumMember string, which
 * equals its name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PersonRelationType
    {
        /// <summary>
        /// Unlike RelationType, whose members end in Of and number 1 to 5, these nine values run 1
        /// to 9 and cannot be cast across.
        /// </summary>
        [EnumMember(Value = "Child")]
        Child = 1,
        [EnumMember(Value = "Parent")]
        Parent = 2,
        [EnumMember(Value = "Spouse")]
        Spouse = 3,
        [EnumMember(Value = "LegalDependent")]
        LegalDependent = 4,
        [EnumMember(Value = "LegalGuardian")]
        LegalGuardian = 5,
        [EnumMember(Value = "FosterChild")]
        FosterChild = 6,
        [EnumMember(Value = "FosterParent")]
        FosterParent = 7,
        [EnumMember(Value = "ContactDependent")]
        ContactDependent = 8,
        [EnumMember(Value = "ContactPerson")]
        ContactPerson = 9,
    }
}
