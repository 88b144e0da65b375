/*
 * After sign-in or reconnection, resolves the entry point and the user record through the user
 * module, connects the push channel when the user has a push link, then publishes the logged-in
 * state and queues an avatar fetch. A failed push connect is logged and swallowed, so the state
 * change and the avatar request still happen. Exceptions from the other calls are not caught here.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class GetEntryPointCommandHandler : RetryableHandler<GetEntryPointCommand>
{
    private readonly IUserModule _userModule;
    private readonly IMessageHub _tinyMessengerHub;
    private readonly IVelnelorApiPushFacade _velnelorApiPushFacade;
    private readonly ICommandProcessor _commandProcessor;
    private readonly ILogger _log;

    public GetEntryPointCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IMessageHub tinyMessengerHub, IVelnelorApiPushFacade velnelorApiPushFacade, ICommandProcessor commandProcessor, IUserModule userModule)
        : base(logger, configuration)
    {
        _tinyMessengerHub = tinyMessengerHub;
        _velnelorApiPushFacade = velnelorApiPushFacade;
        _commandProcessor = commandProcessor;
        _userModule = userModule;
        _log = logger.GetLog<GetEntryPointCommandHandler>();
    }

    protected override void OnExecute(GetEntryPointCommand command)
    {
        var entryPointUri = _userModule.GetEntry();
        // The user lookup takes the entry point resolved just above, so these two calls must stay
        // in this order.
        var user = _userModule.GetUser(entryPointUri);

        // A user without a push link skips the connect step but is still marked logged in.
        if (user.PushLink != null)
        {
            _log.LogDebug("Push connection present. Invoking connect");
            try
            {
                _velnelorApiPushFacade.Connect(user.PushLink, user.OfflineLink, user.GetPartialSelfUri);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to connect to push during Get Entry (possibly during sign in).");
            }
        }

        // The event copies the command's FromReconnection flag into Reconnecting.
        _tinyMessengerHub.Publish(new ApplicationStateChangeEvent(this, ApplicationState.LoggedIn) { Reconnecting = command.FromReconnection });
        _log.LogDebug("ApplicationStateChanged Raised");

        // The avatar work is sent through the command processor as its own command rather than run
        // inline here.
        _commandProcessor.Send(new GetUserAvatarCommand(entryPointUri, user.AvatarLink));
    }
}
