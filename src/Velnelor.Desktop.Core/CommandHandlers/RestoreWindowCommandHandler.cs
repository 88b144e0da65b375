/*
 * Turns a restore-window command into a UIShowClickedEvent on the message hub. It holds no state,
 * and Compensate does nothing.
 */
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RestoreWindowCommandHandler : ICommandHandler<RestoreWindowCommand>
    {
        private readonly IMessageHub _hub;

        public RestoreWindowCommandHandler(IMessageHub hub)
        {
            _hub = hub;
        }

        public void Execute(RestoreWindowCommand command)
        {
            _hub.Publish(new UIShowClickedEvent());
        }

        public void Compensate(RestoreWindowCommand command, CommandFailureReason failureReason)
        {
        }
    }
}
