using System.Diagnostics;
using System.Linq;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public class ProcessInfoProvider : IProcessInfo
    {
        public string GetCurrentProcessName => Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// The names of the running processes with that name in the given session.
        /// </summary>
        public string[] GetProcessesByNameInSessionOf(string processName, int sessionId)
        {
            return Process.GetProcessesByName(processName)
                          .Where(p => p.SessionId == sessionId)
                          .Select(p => p.ProcessName)
                          .ToArray();
        }
    }
}
