/*
 * Returns a list of the given events found unsuitable, using the supplied ILocalEventStore to
 * judge them.
 */
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using System.Collections.Generic;


namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ILocalEventFilter
    {
        List<LocalEvent> FindUnsuitableEvents(IEnumerable<LocalEvent> eventsToCheck, ILocalEventStore localEventStore);
    }
}
