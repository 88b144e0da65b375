/*
 * One parameterless, void call that collects local events when invoked.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ILocalEventsCollector
    {
        void CollectLocalEvents();
    }
}
