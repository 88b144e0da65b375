/*
 * Blocks the calling thread for a jittered delay of a given type and announces the start and end
 * on the message hub. The configuration supplies the bucket bounds for the type, and the generator
 * turns them into a millisecond delay. The wait happens between JitterStartedEvent and
 * JitterEndedEvent.
 */
using System.Threading;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Common.Messaging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Jitter
{
    public class SleepJitteredDelay : ISleepJitteredDelay
    {
        private readonly IJitteredDelayGenerator _jitterGenerator;
        private readonly IConfigureJitter _jitterConguration;
        private readonly IMessageHub _messengerHub;
		private readonly ILogger _log = VelnelorDesktopLogger.GetALog<SleepJitteredDelay>();

        public SleepJitteredDelay(IJitteredDelayGenerator jitterGenerator, IConfigureJitter jitterConguration, IMessageHub messengerHub)
        {
            _jitterGenerator = jitterGenerator;
            _jitterConguration = jitterConguration;
            _messengerHub = messengerHub;
        }

        public void InvokeDelayFor(JitterDelayTypes delayType)
        {
            _log.LogInformation("Jittering for {0} ", delayType);
            // The range is fetched before the start event, so if GetDelayFor throws for an unknown
            // type, no event is published.
            var jitterRange = _jitterConguration.GetDelayFor(delayType);

            _messengerHub.PublishAsync(new JitterStartedEvent(delayType));
            var delayBy = _jitterGenerator.NextMillisecondDelay(jitterRange);
            _log.LogInformation("Jittering for {0} milliseconds", delayBy);
            // The fractional delay is truncated, so a delay of 40000.7 ms sleeps for 40000 ms.
            Thread.Sleep((int)delayBy);
            _messengerHub.PublishAsync(new JitterEndedEvent(delayType));
            _log.LogDebug("Jittering ended after {0} milliseconds for {1}", delayBy, delayType);            
        }

        public bool InvokeDelayFor(JitterDelayTypes delayType, CancellationToken cancellationToken)
        {
            _log.LogInformation("Jittering for {0} ", delayType);
            var jitterRange = _jitterConguration.GetDelayFor(delayType);

            _messengerHub.PublishAsync(new JitterStartedEvent(delayType));
            var delayBy = _jitterGenerator.NextMillisecondDelay(jitterRange);
            _log.LogInformation("Jittering for {0} milliseconds", delayBy);
            // WaitOne returns true when the token is cancelled before the timeout, and returns at
            // once if the token is already cancelled. The end event is published either way.
            var canceled = cancellationToken.WaitHandle.WaitOne((int)delayBy);
            _messengerHub.PublishAsync(new JitterEndedEvent(delayType));
            
            if(canceled) {
                _log.LogDebug("Jittering canelled for {0}", delayType);            
            } else {
                _log.LogDebug("Jittering ended after {0} milliseconds for {1}", delayBy, delayType);  
            }

            // True means the full delay elapsed; false means cancellation cut it short.
            return !canceled;
        }
    }
}
