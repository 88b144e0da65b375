/*
 * Message channel that also handles authentication and pausing. It starts the command queues,
 * compensates failed commands, sends the entry command, pauses, resumes, stops and restarts. It
 * also reports counts of processed, compensated, processing and unprocessed commands, along with a
 * settable time at which a pause should end.
 */
using System;

namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    public interface IAuthoriseMessageChannel : IMessageChannel
    {
        bool IsAuthenticating { get; }
        bool IsPaused { get; }
        DateTime? PausedResumeTime { get; set; }

        void StartCommandQueues();
        void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command;
        void SendEntryCommand(bool fromSignIn, bool fromReconnection = false);
        void Pause();
        void UnPause();
        void StopAndRestart();
        int GetTrafficCommandCount();

        int UnprocessedAuthorisedCommands { get; }
        int ProcessedCommandCount { get; }
        int CompensatedCommandCount { get; }
        string ProcessedCommandsDescription { get; }
        int ProcessingCommandCount { get; }
    }
}
