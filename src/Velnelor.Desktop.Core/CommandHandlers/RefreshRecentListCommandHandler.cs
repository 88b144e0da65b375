/*
 * Performs a full refresh of the recent-items list from the recent-items API. On OK, the entity is
 * mapped and its documents are handed to the recents module together with the command's
 * RefreshExistingItems flag. On NotModified, the module refreshes from its locally cached recents
 * instead. Any other status logs the error and returns, so RecentListRefreshedEvent is published
 * only after one of the two success paths.
 */
using System.Net;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.API;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Common.Messaging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RefreshRecentListCommandHandler : RetryableHandler<RefreshRecentListCommand>
    {
        private readonly IRecentItemsApiFacade _recentApiFacade;
        private readonly IRecentsModule _recentsModule;
        private readonly IMessageHub _messageHub;
        private readonly ILogger _log;

        public RefreshRecentListCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IRecentItemsApiFacade recentApiFacade, IRecentsModule recentsModule, IMessageHub messageHub) : base(logger, configuration)
        {
            _recentApiFacade = recentApiFacade;
            _recentsModule = recentsModule;
            _messageHub = messageHub;
            _log = logger.GetLog<RefreshRecentListCommandHandler>();
        }

        protected override void OnExecute(RefreshRecentListCommand command)
        {
            _log.LogDebug("Performing full refresh of recent items");

            ApiResponse<RecentListResponse> response = _recentApiFacade.Get();
            // Any other status, such as 500, logs the response's error message and ends the
            // command without publishing the refreshed event.
            if (response.Response.StatusCode != HttpStatusCode.OK &&  response.Response.StatusCode != HttpStatusCode.NotModified)
            {
                _log.LogDebug("RecentItems api returned an error: {0}", response.Response.Error.Message);
                return;
            }

            if (response.Response.StatusCode == HttpStatusCode.NotModified)
            {
                _log.LogDebug("RecentItems api returned NotModified. Refreshing locally cached recents");
                _recentsModule.RefreshLocalRecents();
            }
            else
            {
                var recentList = response.Entity.Map();
                // RefreshExistingItems is passed through unchanged; the partial refresh in
                // UpdateRecentListCommandHandler always passes false here.
                _recentsModule.RefreshRecentsFromServer(recentList.Documents, command.RefreshExistingItems);
            }

            _messageHub.Publish(new RecentListRefreshedEvent(this));
        }
    }
}
