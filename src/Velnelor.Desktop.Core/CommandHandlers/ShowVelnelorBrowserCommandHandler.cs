/*
 * Starts the file operation presenter's upload flow for the single file path carried by the
 * command. Every exception is caught and logged, so a failure never propagates out of Execute.
 * Compensate does nothing.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Core.CommandProcessor;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class ShowVelnelorBrowserCommandHandler : ICommandHandler<ShowVelnelorBrowserCommand>
    {
        private readonly IFileOperationPresenter _fileOperationPresenter;
        private readonly ILogger _log;

        public ShowVelnelorBrowserCommandHandler(IFileOperationPresenter fileOperationPresenter, IVelnelorDesktopLogger logger)
        {
            _fileOperationPresenter = fileOperationPresenter;
            _log = logger.GetLog<ShowVelnelorBrowserCommandHandler>();
        }
    
        public void Execute(ShowVelnelorBrowserCommand command)
        {
            try
            {
                _log.LogDebug("Show velnelor browser command with filepath '{0}'", command.FilePath);
                // The presenter takes an array of paths, so the single path is wrapped in a
                // one-element array.
                _fileOperationPresenter.OnUploadFile(new[] {command.FilePath});
            }
            catch (System.Exception ex)
            {
                _log.LogError(string.Format("Unable to show velnelor browser command with filepath '{0}'", command.FilePath), ex);
            }
        }
        public void Compensate(ShowVelnelorBrowserCommand command, CommandFailureReason failureReason)
        {
        }
    }
}
