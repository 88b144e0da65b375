/*
 * Bus message whose content is the Command that could not complete because of a server problem.
 */
using Velnelor.Desktop.Core.CommandProcessor;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class ImpossibleToCompleteCommandBecauseOfServerProblemEvent : GenericTinyMessage<Command>
    {
        public ImpossibleToCompleteCommandBecauseOfServerProblemEvent(object sender, Command content) : base(sender, content)
        {
        }
    }
}
