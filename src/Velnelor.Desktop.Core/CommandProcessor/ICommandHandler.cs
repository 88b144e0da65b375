/*
 * Handler contract that executes a command or compensates it for a failure reason; it is
 * contravariant in T.
 */
using Velnelor.Desktop.Core.CommandProcessor.Channels;

namespace Velnelor.Desktop.Core.CommandProcessor
{
    public interface ICommandHandler<in T>
    {
        void Execute(T command);

        void Compensate(T command, CommandFailureReason failureReason); 
    }
}
