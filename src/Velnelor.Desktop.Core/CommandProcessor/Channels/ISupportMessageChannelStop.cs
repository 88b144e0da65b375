/*
 * Exposes the tasks that consume a channel as an enumerable of Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    public interface ISupportMessageChannelStop
    {
        IEnumerable<Task> TasksConsuming { get; }
    }
}
