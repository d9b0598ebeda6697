// Stand-in for the outside pub/sub client package, which cannot be had here: only the marker
// interface that the library's event types implement.
namespace BrivaTix.PubSub.Client
{
    /// <summary>
    /// Marks a type as the data of a published event message.
    /// </summary>
    public interface IEventMessageData
    {
    }
}
