/*
 * Runs periodic maintenance on a repeating System.Timers.Timer set to the configured slow
 * interval, deciding on each tick which jobs are due. A tick counter, converted to elapsed
 * seconds, is checked against periods of 10 minutes, 15 minutes, one hour, the configured
 * push-reconnect time and 24 hours. Analytics, token refresh, recents sorting, push reconnect and
 * the daily update-and-cleanup batch each fire on their own multiple. Network and backoff checks
 * run on every tick. Analytics is switched off at construction when a proxy is configured.
 */
using System;
using System.Reflection;
using System.Timers;
using Timer = System.Timers.Timer;
using Velnelor.Desktop.Client.Events;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.Housekeeping;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class TimerSlow : ITimerSlow, IDisposable
    {
        protected long _timesTicked;
        private readonly ILogger _log;        
        private readonly int _timerInterval;
        private readonly IConfiguration _configuration;
        private readonly ISendAnalytics _analyticsSender;
        private readonly IResumeAfterBackoff _resumeAfterBackoff;
        private readonly ICleanUpOnStart _cleaner;
        private readonly IVersionProvider _versionProvider;
        private readonly IAutoUpdater _autoUpdater;
        private readonly INetworkMonitor _networkMonitor;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IVelnelorApiPushFacade _apiPushFacade;
        private readonly IMessageHub _messageHub;
        private Timer _timer;
        /// <summary>
        /// Fixed at construction from HasProxy; a later change to the proxy setting neither
        /// re-enables nor disables analytics.
        /// </summary>
        private readonly bool _analyticsEnabled = true;

        public TimerSlow(IVelnelorDesktopLogger logger, IConfiguration configuration, ISendAnalytics analyticsSender, IResumeAfterBackoff resumeAfterBackoff, ICleanUpOnStart cleaner, IVersionProvider versionProvider, IAutoUpdater autoUpdater, INetworkMonitor networkMonitor, ICommandProcessor commandProcessor, IVelnelorApiPushFacade apiPushFacade, IMessageHub messageHub)
        {
            _log = logger.GetLog<TimerSlow>();
            _configuration = configuration;
            _analyticsSender = analyticsSender;
            _resumeAfterBackoff = resumeAfterBackoff;
            _cleaner = cleaner;
            _versionProvider = versionProvider;
            _autoUpdater = autoUpdater;            
            _networkMonitor = networkMonitor;
            _commandProcessor = commandProcessor;
            _apiPushFacade = apiPushFacade;
            _messageHub = messageHub;
            _timerInterval = _configuration.TimerIntervalSlow;
            if (_configuration.HasProxy)
            {
                _log.LogWarning("PROXY detected, NO analytics");
                _analyticsEnabled = false;
            }
        }

        public void Start()
        {
            // The timer exists only after Start, so calling RunComponents or Stop earlier would
            // dereference null.
            _timer = new Timer(_timerInterval);
            _timer.Elapsed += (sender, args) => { RunComponents(); };
            _timer.Enabled = true;
            _log.Trace("Started monitoring");
        }

        public void RunComponents()
        {
            _timer.DisableAndRunAction(_log, RunComponentInternal);
        }

        public void Stop()
        {
            _log.Trace("Stopped monitoring");
            _timer.Dispose();
        }

        /// <summary>
        /// True when elapsed seconds (ticks times whole seconds per tick) divide evenly by the
        /// period. With a 60000 ms interval and a 10-minute period, 10 × 60 % 600 is 0, so the
        /// check passes on every tenth tick. The interval is divided by 1000 with integer
        /// truncation, so below 1000 ms the product is 0 and every period matches on each tick. A
        /// zero-length period makes the modulo divide by zero.
        /// </summary>
        private bool hasReachedInterval(TimeSpan ts)
        {
            return (_timesTicked * (_timerInterval / 1000) % (long)ts.TotalSeconds) == 0;
        }

        private void RunComponentInternal(ILogger l)
        {
            // The counter is incremented inside the trace argument, which is evaluated whatever
            // the log level. Removing this line would stop all periods from advancing. The checks
            // below see the new value, so the first tick tests 1, not 0.
            l.Trace("Tick start :" + _timesTicked++);

            if (_analyticsEnabled && hasReachedInterval(TimeSpan.FromMinutes(10)))
            {
                _analyticsSender.Send();
            }

            // Periods can coincide: at 60 elapsed minutes, the 10-minute, 15-minute and hourly
            // blocks all run on the same tick.
            if (hasReachedInterval(TimeSpan.FromMinutes(15)))
            {
                l.LogDebug("Refreshing authorization token, every {0} minutes.", 15);
                _messageHub.Publish(new AccessTokenTokenExpiredEvent());
            }

            if (hasReachedInterval(TimeSpan.FromHours(1)))
            {
                _log.LogDebug("Requesting UI to Sort Recents");
                _messageHub.Publish(new UISortRecents());
            }

            if (hasReachedInterval(TimeSpan.FromMinutes(_configuration.PushReconnectInMinutes)))
            {
                l.LogDebug("Reconnecting push as part of regular reconnect, every {0} minutes.", _configuration.PushReconnectInMinutes);
                _apiPushFacade.Reconnect(null);
            }

            // Once a day, in order: log the version, request the manifest, offer an upgrade
            // against the version of the assembly containing this code, refresh web links, then
            // clean up.
            if (hasReachedInterval(TimeSpan.FromHours(24)))
            {
                _log.LogApplicationVersion(_versionProvider);
                _commandProcessor.Send(new ManifestDownloadCommand());
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                _autoUpdater.DownloadUpgradeIfAvailable(currentVersion, true);                
                _commandProcessor.Send(new RefreshWebLinksCommand());
                _cleaner.CleanUpWhilstAppIsRunning();
            }

            // These two run on every tick, after any periodic jobs that are due.
            _networkMonitor.CheckNetworkAndRaiseEventIfNeeded();
            _resumeAfterBackoff.CheckHasBackedOffAndIsTimeToResume();            
            l.Trace("Tick stop");
        }

        #region IDispose
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
        #endregion
    }
}
