/*
 * One parameterless, void call that checks offline items when invoked.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface IOfflineChecker
    {
        void CheckOfflineItems();
    }
}
