/*
 * Every inter-process command exposes just this read-only string name.
 */
namespace Velnelor.Desktop.Core.IPC.Commands
{
    public interface IInterProcessCommand
    {
         string CommandName { get; }
    }
}
