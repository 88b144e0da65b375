/*
 * One parameterless Send call that returns no result to the caller.
 */
namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ISendAnalytics
    {
        void Send();
    }
}
