/*
 * Refreshes every offline document and then reconnects push for the current user. The command's
 * flag is copied onto the push facade first, so the connect below already sees it. The user record
 * comes from the local settings store.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class RefreshAllOfflineDocumentsCommandHandler : RetryableHandler<RefreshAllOfflineDocumentsCommand>
{
    private readonly IUserSettingStore _userSettingStore;
    private readonly IOfflineModule _offlineModule;
    private readonly ILogger _log;
    private readonly IVelnelorApiPushFacade _velnelorApiPushFacade;

    public RefreshAllOfflineDocumentsCommandHandler(IOfflineModule offlineModule,
        IUserSettingStore userSettingStore,
        IVelnelorDesktopLogger logger,
        IConfiguration configuration,
        IVelnelorApiPushFacade velnelorApiPushFacade) :
        base(logger, configuration)
    {
        _userSettingStore = userSettingStore;
        _velnelorApiPushFacade = velnelorApiPushFacade;
        _offlineModule = offlineModule;
        _log = logger.GetLog<RefreshAllOfflineDocumentsCommandHandler>();
    }

    protected override void OnExecute(RefreshAllOfflineDocumentsCommand offlineDocumentsCommand)
    {
        _log.LogDebug("Refreshing all offline documents: option to send all subscriptions together on next connect = {0}",
            offlineDocumentsCommand.SendAllPushSubscriptionsTogetherOnConnect);

        // Set before Connect, so the facade already holds the option when the connection is made.
        _velnelorApiPushFacade.SendAllPushSubscriptionsTogetherOnConnect = offlineDocumentsCommand.SendAllPushSubscriptionsTogetherOnConnect;
        // The offline refresh runs before the push check, so it happens even for users without a
        // push link.
        _offlineModule.RefreshOfflineFiles();
        var user = _userSettingStore.Get();

        // Without a push link, neither the connect nor the user subscription happens. A failing
        // Connect is not caught here, so SubscribeUserUpdateFor is skipped and the exception
        // leaves OnExecute.
        if (user.PushLink != null)
        {
            _log.LogDebug("Subscribing to user updates {0}", user.SelfLink);
            _velnelorApiPushFacade.Connect(user.PushLink, user.OfflineLink, user.GetPartialSelfUri);
            _velnelorApiPushFacade.SubscribeUserUpdateFor(user.SelfLink);
        }
    }
}
