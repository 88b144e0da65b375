/*
 * Start and stop pair for observing file system events; neither returns a status.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface IFileSystemEventObserver
    {
        void Observe();
         void StopObserving();
    }
}
