/*
 * Reports a document view to the recent-items API. A null viewed link logs a warning and returns
 * before any API call. A false result from AddToRecents only logs a warning and does not throw, so
 * the handler completes normally in both cases.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.API;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RegisterDocumentViewedActivityCommandHandler : RetryableHandler<RegisterDocumentViewedActivityCommand>
    {
        private readonly IRecentItemsApiFacade _recentApi;
        private readonly ILogger _logger;

        public RegisterDocumentViewedActivityCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IRecentItemsApiFacade recentApi)
            : base(logger, configuration)
        {
            _recentApi = recentApi;
            _logger = logger.GetLog<RegisterDocumentViewedActivityCommandHandler>();
        }

        protected override void OnExecute(RegisterDocumentViewedActivityCommand command)
        {
            if (command.DocumentViewedUri == null)
            {
                _logger.LogWarning("Unable to register document view activity as viewed link is not available");
                return;
            }

            _logger.LogDebug("Sending document view activity at {0}", command.DocumentViewedUri);
            var success = _recentApi.AddToRecents(command.DocumentViewedUri);
            if (!success)
            {
                _logger.LogWarning("Unable to add {0} to recents  {0}", command.DocumentViewedUri);
            }
        }
    }
}
