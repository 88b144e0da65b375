/*
 * Disposable runner with only Start; it has no Stop member, so disposal is the only other
 * lifecycle call.
 */
using System;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ITimedComponentRunner : IDisposable
    {
        void Start();

    }
}
