/*
 * Handles AddRecentItemCommand by posting its document URI, title, content type, workspace title
 * and extension to the recent-items facade; the logger and configuration go to the
 * RetryableHandler base.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.API;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    /// <summary>
    /// Adds a document to the user's recent items on the server.
    /// </summary>
    public class AddRecentItemCommandHandler : RetryableHandler<AddRecentItemCommand>
    {
        private readonly IRecentItemsApiFacade _recentApi;
        private readonly ILogger _logger;

        public AddRecentItemCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IRecentItemsApiFacade recentApi)
            : base(logger, configuration)
        {
            _recentApi = recentApi;
            // The log is obtained from the desktop logger for this handler type.
            _logger = logger.GetLog<AddRecentItemCommandHandler>();
        }

        protected override void OnExecute(AddRecentItemCommand command)
        {
            _logger.LogDebug("Adding {0} to recent items", command.DocumentUri);
            // A null extension is sent as an empty string; the other fields are passed as they
            // are.
            _recentApi.Post(command.DocumentUri, command.Title, command.ContentType, command.WorkspaceTitle, command.Extension ?? string.Empty);
        }
    }
}
