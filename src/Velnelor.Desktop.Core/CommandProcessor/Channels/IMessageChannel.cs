/*
 * Core command channel: it is started with a worker count and a cancellation token and receives
 * commands through Send, and it inherits the rebuild, stop, wait and disposal contracts.
 */
using System;
using System.Threading;

namespace Velnelor.Desktop.Core.CommandProcessor.Channels;

public interface IMessageChannel : ISupportMessageChannelRebuild, ISupportMessageChannelStop, ISupportMessageChannelWait, IDisposable
{
    bool IsCurrentlyProcessingEntryCommand { get; }

    void Start(int workerCount, CancellationToken cancellationToken);

    void Send<T>(T command) where T : Command;
}
