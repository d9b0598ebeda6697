/*
 * Wraps a single payload of type T in a settable Data property.
 */
namespace BrivaTix.Core.Api.Client
{
    public interface IResult<T>
    {
        T Data { get; set; }
    }
}
