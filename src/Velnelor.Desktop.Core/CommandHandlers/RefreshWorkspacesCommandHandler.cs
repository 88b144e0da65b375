/*
 * Refreshes workspace data by reloading the user through the user module, using the SelfLink of
 * the stored user setting. When no user setting is stored, it logs and returns without contacting
 * the module.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RefreshWorkspacesCommandHandler : RetryableHandler<RefreshWorkspacesCommand>
    {
        private readonly IUserSettingStore _userSettingStore;
        private readonly IUserModule _userModule;
        private readonly ILogger _log;

        public RefreshWorkspacesCommandHandler(IUserModule userModule, IUserSettingStore userSettingStore, IVelnelorDesktopLogger logger, IConfiguration configuration)
            : base(logger, configuration)
        {
            _userSettingStore = userSettingStore;
            _userModule = userModule;
            _log = logger.GetLog<RefreshWorkspacesCommandHandler>();
        }

        protected override void OnExecute(RefreshWorkspacesCommand command)
        {
            _log.LogDebug("Calling Refresh workspaces command");

            var user = _userSettingStore.Get();
            if (user == null)
            {
                _log.LogDebug("User Information not available. Please call entry before getting workspace");
                return;
            }

            // The returned user is not used here; only the module call's own effects matter.
            _userModule.GetUser(user.SelfLink);
        }
    }  
}
