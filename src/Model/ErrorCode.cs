/*
 * Lists error codes with kebab-case wire strings, extending the ApiResponseErrorCode set with
 * duplicate-unique-key, unauthorized and invalid-app-uid.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BrivaTix.Core.Api.Client.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ErrorCode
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
        /// Inserting this at 5 shifts every later value by one against ApiResponseErrorCode, so
        /// InternalError is 9 here but 8 there.
        /// </summary>
        [EnumMember(Value = "duplicate-unique-key")]
        DuplicateUniqueKey = 5,
        [EnumMember(Value = "cannot-parse-token")]
        CannotParseToken = 6,
        [EnumMember(Value = "invalid-token")]
        InvalidToken = 7,
        [EnumMember(Value = "missing-scopes")]
        MissingScopes = 8,
        [EnumMember(Value = "internal-error")]
        InternalError = 9,
        /// <summary>
        /// Unauthorized and InvalidAppUid have no counterpart in ApiResponseErrorCode.
        /// </summary>
        [EnumMember(Value = "unauthorized")]
        Unauthorized = 10,
        [EnumMember(Value = "invalid-app-uid")]
        InvalidAppUid = 11
    }
}
