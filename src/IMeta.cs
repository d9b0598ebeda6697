/*
 * Gives a result object a settable Metadata block alongside its data.
 */
namespace BrivaTix.Core.Api.Client
{
    public interface IMeta
    {
        Model.Metadata Meta { get; set; }
    }
}
