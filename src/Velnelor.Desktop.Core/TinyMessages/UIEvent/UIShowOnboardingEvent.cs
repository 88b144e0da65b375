/*
 * A TinyMessenger message that carries only a System.Version, set by the constructor, for delivery
 * through a hub to its subscribers.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages.UIEvent
{
    public class UIShowOnboardingEvent : ITinyMessage
    {
        public UIShowOnboardingEvent(System.Version currentVersion)
        {
            CurrentVersion = currentVersion;
        }
        public object Sender { get; private set; }
        public System.Version CurrentVersion { get; set; }
    }
}
