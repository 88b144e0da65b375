/*
 * Declares three parameterless cleanup calls that return nothing, so callers get no status back.
 */
namespace Velnelor.Desktop.Core.Housekeeping
{
    public interface ICleanUpOnStart
    {
        void DeleteDataFromLastRun();
        void PerformStartupCleanup();
        void CleanUpWhilstAppIsRunning();
    }
}
