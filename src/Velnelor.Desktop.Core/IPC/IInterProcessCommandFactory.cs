/*
 * Internal contract that turns one raw string message into a list of Command objects.
 */
using Velnelor.Desktop.Core.CommandProcessor;
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.IPC
{
    internal interface IInterProcessCommandFactory
    {
        IList<Command> Create(string message);
    }
}
