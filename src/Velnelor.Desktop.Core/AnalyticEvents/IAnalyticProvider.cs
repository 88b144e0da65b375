/*
 * Contract that sends one batch of decorated analytics events.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.AnalyticEvents
{
    public interface IAnalyticProvider
    {
        void SendEvents(IEnumerable<AnalyticEventDecorated> eventsToSend);
    }
}
