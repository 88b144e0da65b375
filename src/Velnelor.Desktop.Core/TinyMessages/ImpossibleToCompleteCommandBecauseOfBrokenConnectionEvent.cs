/*
 * Bus message whose content is the Command that could not complete because the connection was
 * broken.
 */
using Velnelor.Desktop.Core.CommandProcessor;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent : GenericTinyMessage<Command>
    {
        public ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent(object sender, Command content) : base(sender, content)
        {
        }
    }
}
