/*
 * Exceptions for failed API calls: ApiRequestException keeps the HTTP status code, the raw
 * response body and the error details taken from the parsed error body.
 */
using System;
using System.Net.Http;

namespace BrivaTix.Core.Api.Client
{
    public class ApiRequestException: Exception
    {
        public ApiRequestException(string message, int statusCode, string content, BrivaTix.Core.Api.Client.Model.ApiResponseErrorData error): base(message) {
            StatusCode = statusCode;
            Content = content;
            // Only the Error member of the parsed body is kept, and a null argument leaves Error
            // null.
            Error = error?.Error;
        }


        public int StatusCode { get; set; }
        public string Content { get; set; } = "";
        public BrivaTix.Core.Api.Client.Model.ApiResponseErrorDetails Error { get; set; }
    }

    public class UnauthorizedException : Exception
    {
        public UnauthorizedException(string message): base(message)
        {
        }
    }
}
