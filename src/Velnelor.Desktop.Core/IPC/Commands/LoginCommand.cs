/*
 * Inter-process command carrying a login message, selected by its name constant when incoming JSON
 * is read.
 */
namespace Velnelor.Desktop.Core.IPC.Commands
{
    public class LoginCommand : InterProcessCommandBase
    {
        internal const string LoginCommandName = "Login";

        public override string CommandName
        {
            get { return LoginCommandName; }
        }

        public string Message { get; set; }
    }
}
