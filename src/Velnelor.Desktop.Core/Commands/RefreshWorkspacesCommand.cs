/*
 * Parameterless command whose only behavior is opting in to run while jittering.
 */
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RefreshWorkspacesCommand : Command
{
    public RefreshWorkspacesCommand()
    {
        CanWorkWhileJittering = true;
    }
}
