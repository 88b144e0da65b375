/*
 * Detects whether more than one process with the current process's name runs in a given session,
 * and logs a warning when it does.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Abstractions.Common
{
    public class ProcessWrapper : IProcessWrapper
    {
        private readonly IProcessInfo _processInfo;
        private readonly ILogger _log;
        public ProcessWrapper(IProcessInfo processInfo, IVelnelorDesktopLogger logger)
        {
            _processInfo = processInfo;
            _log = logger.GetLog<ProcessWrapper>();
        }
        public bool AnotherProcessExistsIn(int sessionId)
        {
            // Counts processes with the current name in that session; more than one, for example
            // two in session 2, counts as a duplicate.
            var isDupe = _processInfo.GetProcessesByNameInSessionOf(_processInfo.GetCurrentProcessName, sessionId)
                                     .Length > 1;
            if (isDupe)
                _log.LogWarning($"Duplicate process detected");
            return isDupe;
        }
    }
}
