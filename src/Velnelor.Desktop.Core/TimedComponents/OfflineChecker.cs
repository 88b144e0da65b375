/*
 * Queues a refresh of all offline documents when the stored user setting has an offline link and
 * no local events are waiting. Without a user setting or an offline link it logs and returns, and
 * a later call tries again. When unprocessed local events exist it skips the refresh, leaving
 * those changes to be handled first.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public class OfflineChecker : IOfflineChecker
    {
        private readonly ILocalEventStore _localEventStore;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IUserSettingStore _userSettingStore;
        private readonly ILogger _log = Common.Logging.VelnelorDesktopLogger.GetALog<OfflineChecker>();

        public OfflineChecker(ILocalEventStore localEventStore, ICommandProcessor commandProcessor,IUserSettingStore userSettingStore)
        {
            _localEventStore = localEventStore;
            _commandProcessor = commandProcessor;
            _userSettingStore = userSettingStore;
        }

        public void CheckOfflineItems()
        {
            _log.Trace("Start check");

            // get the user
            var userSetting = _userSettingStore.Get();

            // if its null, skip and wait until the app has called us with a user
            if (userSetting == null || userSetting.OfflineLink == null)
            {
                // hasOffline is built as text because OfflineLink cannot be read when userSetting
                // is null; in that case it falls back to "false".
                var hasOffline = userSetting != null ? (userSetting.OfflineLink != null).ToString() : "false";
                _log.LogInformation($"No offline files as hasUser:{userSetting == null} with offline:{hasOffline}");
                return;
            }

            if (!_localEventStore.HasUnprocessedLocalEvents())
            {
                _log.LogInformation("No local events found - starting check");

                // The refresh is sent through the command processor with the stored offline link
                // rather than run here.
                _commandProcessor.Send(new RefreshAllOfflineDocumentsCommand(userSetting.OfflineLink, false));
            }
            else
            {
                _log.LogDebug("Local events found - no check");
            }

            _log.Trace("Stopped check");
        }
    }
}
