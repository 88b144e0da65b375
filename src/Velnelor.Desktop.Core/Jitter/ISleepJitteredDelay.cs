/*
 * Waits for a delay of a JitterDelayTypes kind; one overload takes a CancellationToken and returns
 * bool.
 */
using System.Threading;

namespace Velnelor.Desktop.Core.Jitter
{
    public interface ISleepJitteredDelay
    {
        void InvokeDelayFor(JitterDelayTypes delayType);
        bool InvokeDelayFor(JitterDelayTypes delayType, CancellationToken cancellationToken);
    }
}
