/*
 * Finishes a login by pulling the code parameter out of a response string, exchanging it through
 * ICredentialsManager and announcing the result on the message hub. RegisterCallback supplies the
 * action to run after a successful exchange and the command named in connectivity or
 * server-failure events. Process and ClientForbidden both clear the pending callback, so it runs
 * at most once and the next login flow can register.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Events;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;
using System;
using System.Text.RegularExpressions;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules;

public class LoginResponseProcessor : ILoginResponseProcessor
{
    public const string LoginSuccessfulResultTokenTitle = "code";
    public const string LoginFailedResultTokenTitle = "error";
    public const string LoginFailedUnAuthorizedClientKey = "unauthorized_client";

    public const string LoginFailedErrorDescriptionKey = "error_description";

    private readonly ICredentialsManager _credentialsManager;
    private readonly IMessageHub _messageHub;
    private readonly ILogger _log;

    private Action? _userLoggedInAction;
    private Command? _command;

    public LoginResponseProcessor(IMessageHub messageHub, ICredentialsManager credentialsManager, IVelnelorDesktopLogger logger)
    {
        _credentialsManager = credentialsManager;
        _messageHub = messageHub;
        _log = logger.GetLog<LoginResponseProcessor>();
    }


    public void RegisterCallback(Action userLoggedInAction, Command command)
    {
        // Only one login flow may be pending. A second registration keeps the first callback and
        // command and publishes MisconfiguredApplicationEvent instead.
        if(_userLoggedInAction != null)
        {
            _log.LogDebug("Unexepcted call to login. There is already a login flow in process.");
            _messageHub.Publish(new MisconfiguredApplicationEvent());
            return;
        }

        _userLoggedInAction = userLoggedInAction;
        _command = command;
    }

    public void Process(string tokenString)
    {
        _log.LogDebug("processing login response");
        var token = ScrapeToken(tokenString);
        try
        {
            // The two logged-in events and the callback follow only if the code exchange returns
            // normally; any exception skips all three.
            _credentialsManager.GetCredentialsForCodeAndSave(token);
            _messageHub.Publish(new UserLoggedInEvent(this));
            _messageHub.Publish(new ApplicationStateChangeEvent(this, ApplicationState.LoggedIn));

            if (_userLoggedInAction != null)
            {
                _userLoggedInAction();
                _userLoggedInAction = null;
            }
        }
        catch (Client.Exceptions.RetryThresholdReachedException exception)
        {
            // Reasons other than these two publish nothing, and the exception is not rethrown.
            switch (exception.Reason)
            {
                case RetryFailureReason.ConnectivityIssue:
                    _messageHub.Publish(new ImpossibleToCompleteCommandBecauseOfBrokenConnectionEvent(this, _command));
                    break;
                case RetryFailureReason.ServerProblem:
                    _messageHub.Publish(new ImpossibleToCompleteCommandBecauseOfServerProblemEvent(this, _command));
                    break;
            }
        }
        catch (VelnelorAuthenticationException e)
        {
            // Authentication failures are published and then rethrown, while other
            // VelnelorExceptionBase failures below are logged, published and swallowed.
            _messageHub.Publish(new AuthenticationExceptionEvent(e));
            throw e;
        }
        catch (VelnelorExceptionBase e)
        {
            VelnelorDesktopLogger.LogException(_log, e, false);
            _messageHub.Publish(new AuthenticationExceptionEvent(e as  VelnelorAuthenticationException));
        }
        catch (Exception e)
        {
            _log.LogError(e, "Unexpected error processing login response");
            throw;
        }
        finally
        {
            // Clears the callback whatever the outcome, so a failed attempt doesn't block the next
            // RegisterCallback; _command keeps its value.
            _userLoggedInAction = null;
        }
    }

    public void ClientForbidden(string errorMessage)
    {
        _userLoggedInAction = null;
        // Drops the pending callback without running it, so a later login flow can register.
        _messageHub.PublishAsync(new ClientForbiddenEvent(errorMessage));
    }
    
    /// <summary>
    /// Example: a response containing code=abc123&amp;state=x yields abc123. The regex takes
    /// everything after the first code=, and the split stops at the next ampersand; if there is no
    /// match, the result is an empty string.
    /// </summary>
    private string ScrapeToken(string html)
    {
        // Removing line breaks lets the greedy .* run past them, since . does not match a newline;
        // only the exact Environment.NewLine sequence is removed.
        string stringToParse = html.Replace(Environment.NewLine, string.Empty);
        string tokenSearch = $"{LoginSuccessfulResultTokenTitle}=(.*)";
        Regex tokenRegex = new Regex(tokenSearch);

        var matches = tokenRegex.Match(stringToParse);

        var tokenValue = matches.Groups[1].Value.Trim();

        return tokenValue.Split('&')[0];
    }
    
}
