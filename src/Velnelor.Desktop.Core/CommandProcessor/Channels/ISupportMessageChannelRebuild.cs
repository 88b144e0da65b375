/*
 * Lets a channel be inspected and emptied: count all commands or only those matching a predicate,
 * read the current command and all commands, and clear.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.CommandProcessor.Channels
{
    public interface ISupportMessageChannelRebuild
    {
        int Count(Func<Command, bool> predicate);
        int Count();

        Command CurrentCommand { get; }

        IEnumerable<Command> GetAllCommands();
        void Clear();
    }
}
