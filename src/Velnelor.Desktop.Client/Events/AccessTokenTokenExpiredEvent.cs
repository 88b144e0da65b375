namespace Velnelor.Desktop.Client.Events
{
    using TinyMessenger;

    /// <summary>
    /// Sender is never assigned here, so it is always null.
    /// </summary>
    public class AccessTokenTokenExpiredEvent : ITinyMessage
    {
        // <summary>
        // source of message
        // </summary>
        public object Sender { get; private set; }
    }
}
