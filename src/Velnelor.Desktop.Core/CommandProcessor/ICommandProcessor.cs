/*
 * Disposable front for command processing. It sends commands, starts the queues, compensates
 * failures, and pauses and resumes with an optional resume time. It also sends the entry command,
 * where fromReconnection defaults to false, restarts, and reads the traffic count.
 */
using Velnelor.Desktop.Core.CommandProcessor.Channels;
using System;

namespace Velnelor.Desktop.Core.CommandProcessor;

public interface ICommandProcessor : IDisposable
{
    bool IsPaused { get; }
    DateTime? PausedResumeTime { get; set; }

    void Send<T>(T command) where T : Command;

    void StartCommandQueues();

    void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command;

    void Pause();

    void UnPause();
    
    void SendEntryCommand(bool fromSignIn, bool fromReconnection = false);

    void StopAndRestart();

    int GetTrafficCommandCount();
}
