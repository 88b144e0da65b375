/*
 * Declares one parameterless hook through which an implementer attaches its event subscriptions.
 */
namespace Velnelor.Desktop.Core.EventSubscribers
{
    public interface IApplicationEventSubscriber
    {
        void SubscribeToEvents();
    }
}
