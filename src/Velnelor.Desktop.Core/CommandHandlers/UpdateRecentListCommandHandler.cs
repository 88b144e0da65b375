/*
 * Performs a partial refresh of the recent-items list. It shares the API call and mapping with the
 * full refresh in RefreshRecentListCommandHandler, but always passes false for the
 * refresh-existing flag. Unlike that handler, it publishes no refreshed event, and a NotModified
 * response ends the command without reloading the local recents.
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
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class UpdateRecentListCommandHandler : RetryableHandler<UpdateRecentListCommand>
    {
        private readonly IRecentItemsApiFacade _recentApiFacade;
        private readonly IRecentsModule _recentsModule;
        private readonly ILogger _log;

        public UpdateRecentListCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IRecentItemsApiFacade recentApiFacade, IRecentsModule recentsModule)
            : base(logger, configuration)
        {
            _recentApiFacade = recentApiFacade;
            _recentsModule = recentsModule;
            _log = logger.GetLog<UpdateRecentListCommandHandler>();
        }

        protected override void OnExecute(UpdateRecentListCommand command)
        {
            _log.LogDebug("Performing partial refresh of recent items");
            
            ApiResponse<RecentListResponse> recentItems = _recentApiFacade.Get();
            if (recentItems.Response.StatusCode != HttpStatusCode.OK)
            {
                // NotModified is logged and ends the command. The full refresh instead calls
                // RefreshLocalRecents in this case.
                if (recentItems.Response.StatusCode == HttpStatusCode.NotModified)
                {
                    _log.LogDebug("RecentItems api have no update. Nothing to update");
                    return;
                }

                // Any status other than OK or NotModified logs the response's error message and
                // returns.
                _log.LogDebug("RecentItems api returned an error: {0}", recentItems.Response.Error.Message);
                return;
            }

            var recentList = recentItems.Entity.Map();
            // Fixed false, unlike the full refresh, which passes the command's
            // RefreshExistingItems value.
            _recentsModule.RefreshRecentsFromServer(recentList.Documents, false);
        }
    }
}
