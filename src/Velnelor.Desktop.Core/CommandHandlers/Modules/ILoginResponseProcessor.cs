/*
 * Login contract: register a callback together with a command, process a token string, and report
 * a forbidden client with a message.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules
{
    using System.Diagnostics;

    public interface ILoginResponseProcessor
    {
        void RegisterCallback(Action userLoggedInAction, Command command);
        void Process(string tokenString);
        void ClientForbidden(string errorMessage);
    }
}
