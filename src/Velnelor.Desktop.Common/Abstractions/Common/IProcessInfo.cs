/*
 * Reports the current process name and the processes with a given name in a given session.
 */
namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public interface IProcessInfo
    {
        string GetCurrentProcessName { get; }
        string[] GetProcessesByNameInSessionOf(string processName, int sessionId);
    }
}
