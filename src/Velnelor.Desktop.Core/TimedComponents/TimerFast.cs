/*
 * Runs a fixed sequence of local work on a repeating System.Timers.Timer whose period comes from
 * the configured fast interval. Start creates the timer, hooks its Elapsed event to RunComponents
 * and begins file-system observation. Each tick counts itself and passes RunComponentInternal,
 * with the log, to DisableAndRunAction. RunComponentInternal updates traffic, checks the local
 * event store, processes the download queue and collects local events, in that order. Stop and
 * Dispose both release the timer, and Stop also ends file-system observation.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.UI.Traffic;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class TimerFast : ITimerFast, IDisposable
    {
        protected long _timesTicked;
        private readonly ILogger _log;        
        private readonly int _timerInterval;
        private readonly ILocalEventsCollector _localEventsCollector;
        private readonly IDownloadQueueWatcher _downloadQueueWatcher;
        private readonly ILocalEventStoreWatcher _localEventStoreWatcher;
        private readonly IFileSystemEventObserver _fileSystemEventObserver;
        private readonly ITrafficPresenter _trafficPresenter;
        private Timer _timer;

        public TimerFast(IVelnelorDesktopLogger logger, IConfiguration configuration, ILocalEventsCollector localEventsCollector, IDownloadQueueWatcher downloadQueueWatcher, ILocalEventStoreWatcher localEventStoreWatcher, IFileSystemEventObserver fileSystemEventObserver, ITrafficPresenter trafficPresenter)
        {
            _localEventsCollector = localEventsCollector;
            _downloadQueueWatcher = downloadQueueWatcher;
            _localEventStoreWatcher = localEventStoreWatcher;
            _fileSystemEventObserver = fileSystemEventObserver;
            _trafficPresenter = trafficPresenter;
            _timerInterval = configuration.TimerIntervalFast;
            _log = logger.GetLog<TimerFast>();
        }

        public void Start()
        {
            // The timer exists only after Start, so calling RunComponents or Stop earlier would
            // dereference null.
            _timer = new Timer(_timerInterval);
            // Elapsed fires on a thread-pool thread, and it fires repeatedly because AutoReset
            // keeps its default. The components therefore run off the caller's thread.
            _timer.Elapsed += (sender, args) => { RunComponents();};
            _timer.Enabled = true;
            _log.Trace("Started monitoring");
            _fileSystemEventObserver.Observe();
        }

       public void RunComponents()
        {
            _timesTicked++;
            // The tick is counted before the action is handed over, whatever DisableAndRunAction
            // then does with it.
            _timer.DisableAndRunAction(_log, RunComponentInternal);
        }

        public void Stop()
        {
            _log.Trace("Stopped monitoring");
            _timer.Dispose();
            _fileSystemEventObserver.StopObserving();
        }

        private void RunComponentInternal(ILogger l)
        {
            l.Trace("Tick start");
            _trafficPresenter.UpdateTraffic();                        
            _localEventStoreWatcher.CheckForLocalEvents();
            _downloadQueueWatcher.ProcessDownloadQueue();            
            _localEventsCollector.CollectLocalEvents();
            l.Trace("Tick stop");
        }

        #region IDispose
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the timer; file-system observation is ended by Stop, not here. Clearing
        /// the field makes repeat calls skip it.
        /// </summary>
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
