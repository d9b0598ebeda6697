/*
 * Maps API error codes to their kebab-case wire strings, such as invalid-key-reference for
 * InvalidKeyReference.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ApiResponseErrorCode
    {
        [EnumMember(Value = "not-found")]
        NotFound = 1,
        [EnumMember(Value = "invalid-query")]
        InvalidQuery = 2,
        [EnumMember(Value = "invalid-body")]
        InvalidBody = 3,
        [EnumMember(Value = "invalid-key-reference")]
        InvalidKeyReference = 4,
        /// <summary>
        /// From here on the numbers differ from ErrorCode, which inserts DuplicateUniqueKey at 5,
        /// so convert between the two by string, not by casting.
        /// </summary>
        [EnumMember(Value = "cannot-parse-token")]
        CannotParseToken = 5,
        [EnumMember(Value = "invalid-token")]
        InvalidToken = 6,
        [EnumMember(Value = "missing-scopes")]
        MissingScopes = 7,
        [EnumMember(Value = "internal-error")]
        InternalError = 8,
    }
}
