/*
 * Wraps one authorise channel, taken from the channel factory at construction, and passes each
 * send, counter query and queue-control call straight to it. The constructor also subscribes to
 * ApiSaturationEvent on the message hub. Saturation notices then arrive through
 * OnBackOffStatusReceived, which sets the channel's resume time and pauses it. Dispose releases
 * the channel and clears the reference. Send is the only member that checks for a cleared channel,
 * and it logs instead of forwarding.
 */
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor.Channels;
using Velnelor.Desktop.Core.Jitter;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandProcessor;

using System;

// Forwards commands and queue control to the authorised message channel,
// and pauses processing when the API reports saturation.
public class CommandProcessor : ICommandProcessor, IDisposable
{
    private readonly ILogger _log;
    private readonly ISleepJitteredDelay _jitteredDelay;
    private IAuthoriseMessageChannel? _authoriseChannel;

    public CommandProcessor(IMessageHub messageHub, IMessageChannelFactory channelFactory, ISleepJitteredDelay jitteredDelay)
    {
        _jitteredDelay = jitteredDelay;
        _log = VelnelorDesktopLogger.GetALog<CommandProcessor>();
        messageHub.Subscribe<ApiSaturationEvent>(OnBackOffStatusReceived);
        // Kept in a field so Dispose can release it and Send can detect when it is gone.
        _authoriseChannel = channelFactory.AuthoriseChannel;
    }

    /// <summary>
    /// Unlike the other counters, this one calls Count() on the channel instead of reading a
    /// channel property.
    /// </summary>
    public int UnprocessedInitialCommands => _authoriseChannel.Count();
    public int UnprocessedAuthorisedCommands => _authoriseChannel.UnprocessedAuthorisedCommands;
    public int ProcessedCommandCount => _authoriseChannel.ProcessedCommandCount;
    public int CompensatedCommandCount => _authoriseChannel.CompensatedCommandCount;
    public string ProcessedCommandsDescription => _authoriseChannel.ProcessedCommandsDescription;
    public int ProcessingCommandCount => _authoriseChannel.ProcessingCommandCount;
    public bool IsPaused => _authoriseChannel.IsPaused;

    public DateTime? PausedResumeTime
    {
        get => _authoriseChannel.PausedResumeTime;
        set => _authoriseChannel.PausedResumeTime = value;
    }

    public void Send<T>(T command) where T : Command
    {
        // True after Dispose, which nulls the channel; the command is logged and dropped, not
        // queued.
        if (_authoriseChannel == null)
        {
            _log.LogInformation("Failed to add command {0} as no queue", command);
            return;
        }

        _log.LogDebug("Processing:{0} id:{2} in queue:{1}", (object)command.GetType().Name, _authoriseChannel.Count(), command.Id);
        _authoriseChannel.Send(command);
    }

    public void StartCommandQueues()
    {
        _authoriseChannel.StartCommandQueues();
    }

    public void StopAndRestart()
    {
        _authoriseChannel.StopAndRestart();
    }

    public void Compensate<T>(T command, CommandFailureReason failureReason, bool recoveringFromConnectionProblem) where T : Command
    {
        _authoriseChannel.Compensate(command, failureReason, recoveringFromConnectionProblem);
    }

    public void Pause()
    {
        _authoriseChannel.Pause();
    }

    public void UnPause()
    { 
        _authoriseChannel.UnPause();
    }

    public void SendEntryCommand(bool fromSignIn, bool fromReconnection = false)
    {
        _authoriseChannel.SendEntryCommand(fromSignIn, fromReconnection);
    }

    public int GetTrafficCommandCount()
    {
        return  _authoriseChannel.GetTrafficCommandCount();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path does work; with false nothing is released.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposing) return;

        if (_authoriseChannel != null)
        {
            _authoriseChannel.Dispose();
            // Clearing the field makes a second Dispose a no-op and makes Send drop commands.
            _authoriseChannel = null;
        }
    }

    private void OnBackOffStatusReceived(ApiSaturationEvent obj)
    {
        // The jittered delay runs first, before the resume time is set or the channel is paused.
        _jitteredDelay.InvokeDelayFor(JitterDelayTypes.ApiSaturation);
        // Set on every event, even when already paused, so each notice replaces the resume time: a
        // BackOffDelay of 30 gives now plus 30 seconds in UTC.
        PausedResumeTime = DateTime.UtcNow.AddSeconds(obj.BackOffDelay);

        if (!IsPaused)
        {
            // The second value is the delay in milliseconds, so 30 seconds is logged as 30000.
            _log.LogInformation("Pausing Command Processor due to Api Saturation waiting:{0} secs:{1} delayTil {2}", obj.BackOffDelay, obj.BackOffDelay * 1000,
                PausedResumeTime.ToDateTimeStringFromNullable());

            Pause();
        }
        else
        {
            _log.LogInformation("Would Pause Command Processor but already paused. Waiting(secs):{0}",obj.BackOffDelay);
        }
    }
}
