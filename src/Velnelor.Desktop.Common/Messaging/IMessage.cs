/*
 * Base contract for hub messages, carrying the object that sent the message.
 */
namespace Velnelor.Desktop.Common.Messaging
{
    public interface IMessage
    {
        object Sender { get; }
    }
}
