/*
 * Ends a backoff pause once its resume time has passed. Each call reads PausedResumeTime from the
 * command processor. When it is set and not later than the current UTC time, the time is cleared,
 * the processor is unpaused and ApiSaturationResetTimeOverEvent is published.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class ResumeAfterBackoff : IResumeAfterBackoff
    {
        private readonly ICommandProcessor _commandProcessor;
        private readonly IMessageHub _tinyMessenger;
        private ILogger _log = VelnelorDesktopLogger.GetALog<ResumeAfterBackoff>();

        public ResumeAfterBackoff(ICommandProcessor commandProcessor, IMessageHub tinyMessenger)
        {
            _commandProcessor = commandProcessor;
            _tinyMessenger = tinyMessenger;
        }

        /// <summary>
        /// Check if we're paused and it is time to try and resume after backoff
        /// </summary>
        public void CheckHasBackedOffAndIsTimeToResume()
        {
            // With no resume time nothing happens, so a pause that has no resume time is not ended
            // here.
            if (_commandProcessor.PausedResumeTime.HasValue)
            {
                _log.LogDebug("Checking backoff pauseResume:" + _commandProcessor.PausedResumeTime.Value + " now:" + DateTime.UtcNow);
                // The current time is taken in UTC, so PausedResumeTime must be stored in UTC. For
                // a resume time 30 seconds ahead, calls do nothing until that moment, and the
                // first call at or after it resumes.
                if (_commandProcessor.PausedResumeTime.Value <= DateTime.UtcNow)
                {
                    // try and resume...
                    _commandProcessor.PausedResumeTime = null;
                    _commandProcessor.UnPause();
                    
                    // Notify that we're back online
                    _tinyMessenger.Publish(new ApiSaturationResetTimeOverEvent());
                }
            }
        }
    }
}
