/*
 * TinyMessenger message holding a single IsAutoStartUp flag supplied at construction.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UpdateUIOnStartUpEvent : ITinyMessage
{
    public UpdateUIOnStartUpEvent(bool isAutoStartUp)
    {
        IsAutoStartUp = isAutoStartUp;
    }

    public bool IsAutoStartUp { get; set; }

    public object Sender { get; private set; }
}
