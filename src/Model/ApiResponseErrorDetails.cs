/*
 * The code and message in the error object of a failed response.
 */
namespace BrivaTix.Core.Api.Client.Model
{
    public class ApiResponseErrorDetails
    {
        public ApiResponseErrorCode Code { get; set; }
        public string Message { get; set; }
    }
}
