/*
 * One parameterless, void step that processes the download queue when called.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface IDownloadQueueWatcher
    {
        void ProcessDownloadQueue();
    }
}
