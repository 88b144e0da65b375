/*
 * Base for inter-process commands; each subclass returns its own fixed CommandName.
 */
namespace Velnelor.Desktop.Core.IPC.Commands
{
    public abstract class InterProcessCommandBase : IInterProcessCommand
    {
        public abstract string CommandName { get; }
    }
}
