namespace BrivaTix.Core.Api.Client.Model
{
    /// <summary>
    /// Body of a failed request: {"error": {"code": ..., "message": ...}}.
    /// </summary>
    public class ApiResponseErrorData
    {
        public ApiResponseErrorDetails Error { get; set; }
    }
}
