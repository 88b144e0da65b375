/*
 * Contract that turns common analytics events into decorated events that carry the data they need
 * before sending.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.AnalyticEvents
{
    public interface IAnalyticEventDecorator
    {
        IEnumerable<AnalyticEventDecorated> DecorateEventsWithRequiredData(IEnumerable<Velnelor.Desktop.Common.Model.AnalyticsEvent> analyticEvents);
    }
}
