namespace BrivaTix.Core.Api.Client
{
    /// <summary>
    /// Marks a resource client, whatever its record types.
    /// </summary>
    public interface ICrudApiClient
    {
    }
}
