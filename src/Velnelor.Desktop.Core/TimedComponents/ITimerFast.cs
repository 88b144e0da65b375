/*
 * Disposable timer with Start and Stop, shaped the same as ITimerSlow.
 */
using System;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ITimerFast : IDisposable
    {
        void Start();
        void Stop();
    }
}
