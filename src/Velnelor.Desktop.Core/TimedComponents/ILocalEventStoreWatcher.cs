/*
 * One parameterless, void call that checks for local events when invoked.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ILocalEventStoreWatcher
    {
        void CheckForLocalEvents();
    }
}
