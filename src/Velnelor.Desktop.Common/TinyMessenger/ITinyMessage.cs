/*
 * Base message contract in the TinyMessenger namespace, exposing the message's sender.
 */
namespace TinyMessenger
{
    public interface ITinyMessage
    {
        object Sender { get; }
    }
}
