namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Marks a client that the UsingScope and UsingQueryOptions extensions accept.
    /// </summary>
    public interface IApiClient
    {
    }
}
