/*
 * Inter-process command with no payload, which the factory turns into a single window-restore
 * command.
 */
namespace Velnelor.Desktop.Core.IPC.Commands
{
    public class RestoreWindowCommand : InterProcessCommandBase
    {
        internal const string RestoreWindowName = "RestoreWindow";

        public override string CommandName
        {
            get { return RestoreWindowName; }
        }
    }
}
