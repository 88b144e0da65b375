/*
 * Handles the login callback message. A message carrying an authorization code goes to the login
 * processor and is followed by an entry command. Otherwise the message is parsed as a URI whose
 * query may hold an unauthorized_client error, which is reported as a forbidden client. Any other
 * error is ignored, and Compensate does nothing.
 */
using System;
using System.Linq;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class DesktopMessageLoginCommandHandler : ICommandHandler<DesktopMessageLogin>
    {
        private readonly ILoginResponseProcessor _loginResponseProcessor;
        private readonly ICommandProcessor _commandProcessor;
        private readonly ILogger _log;

        public DesktopMessageLoginCommandHandler(
            ILoginResponseProcessor loginResponseProcessor,
            ICommandProcessor commandProcessor,
            IVelnelorDesktopLogger logger)
        {
            _loginResponseProcessor = loginResponseProcessor;
            _commandProcessor = commandProcessor;
            _log = logger.GetLog<DesktopMessageLoginCommandHandler>();
        }

        public void Execute(DesktopMessageLogin command)
        {
            _log.LogDebug("Login callback {0}", command.Id);
            // A plain substring test: any message containing "code" anywhere, not only as a query
            // key, takes this branch.
            if (command.Message.Contains("code"))
            {
                _loginResponseProcessor.Process(command.Message);
                _commandProcessor.SendEntryCommand(true, false);
            }
            else
            {                               
                // The message must be an absolute URI here, or the Uri constructor throws.
                var webAuthResultUri = new Uri(command.Message); 
                var queryNameValuePairs = QueryHelpers.ParseQuery(webAuthResultUri.Query);

                // ParseQuery accepts the leading '?' of Uri.Query. When a key repeats, only its
                // first value is used.
                var error = queryNameValuePairs.TryGetValue("error", out var errorVals)
                    ? errorVals.FirstOrDefault()
                    : null;

                // Compared without regard to case, so "?error=Unauthorized_Client" matches. Any
                // other error value, or none at all, ends the call with no action.
                if (error != null && error.Equals("unauthorized_client", StringComparison.OrdinalIgnoreCase))
                {
                    var sendErrorDescription = queryNameValuePairs.TryGetValue("error_description", out var errorDescriptionVals) 
                        ? errorDescriptionVals.FirstOrDefault()
                        : null;


                    // When error_description is absent, null is passed on.
                    _loginResponseProcessor.ClientForbidden(sendErrorDescription);
                }
            }
            
            
        }

        public void Compensate(DesktopMessageLogin command, CommandFailureReason failureReason)
        {
            
        }   
    }
}
