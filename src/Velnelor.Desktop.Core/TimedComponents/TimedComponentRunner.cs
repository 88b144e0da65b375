/*
 * Groups the fast and slow timers it is given, so that one Start call begins both (fast first) and
 * one Dispose call releases both.
 */
using System;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class TimedComponentRunner : ITimedComponentRunner, IDisposable
    {
        private ITimerFast _fastTimer;
        private ITimerSlow _slowTimer;
        
        public TimedComponentRunner(ITimerFast fastTimer, ITimerSlow slowTimer)
        {
            _fastTimer = fastTimer;
            _slowTimer = slowTimer;
        }

        public void Start()
        {
            _fastTimer.Start();

            _slowTimer.Start();
        }

        #region IDispose
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each timer is disposed once and its field is then cleared, so a second Dispose skips it.
        /// Calling Start after Dispose would fail on the cleared field.
        /// </summary>
        protected virtual void Dispose(bool disposing) 
        {
            if (disposing)
            {
                if (_fastTimer != null)
                {
                    _fastTimer.Dispose();
                    _fastTimer = null;
                }
              
                if (_slowTimer != null)
                {
                    _slowTimer.Dispose();
                    _slowTimer = null;
                }
            }
        }
        #endregion
    }
}
