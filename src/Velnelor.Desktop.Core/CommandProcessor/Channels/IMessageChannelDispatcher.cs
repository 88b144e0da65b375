/*
 * Channel that adds compensation of failed commands and a count of traffic commands.
 */
namespace Velnelor.Desktop.Core.CommandProcessor.Channels;

public interface IMessageChannelDispatcher : IMessageChannel
{
    void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command;

    int GetTrafficCommandCount();
}
