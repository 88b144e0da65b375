/*
 * One parameterless, void check of backoff state and resume time.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface IResumeAfterBackoff
    {
        void CheckHasBackedOffAndIsTimeToResume();
    }
}
