/*
 * Handles an open request coming from the web. The document's self link is queued when the network
 * monitor reports the network available, and otherwise an event is published saying the open was
 * skipped. This handler only queues and downloads nothing itself.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class OpenDocumentFromWebCommandHandler : ICommandHandler<OpenDocumentFromWebCommand>
{
    private readonly IDownloadQueueStore _queue;
    private readonly IMessageHub _messenger;
    private readonly INetworkMonitor _networkMonitor;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<OpenDocumentFromWebCommandHandler>();

    public OpenDocumentFromWebCommandHandler(IDownloadQueueStore queue, IMessageHub messenger, INetworkMonitor networkMonitor)
    {
        _queue = queue;
        _messenger = messenger;
        _networkMonitor = networkMonitor;
    }

    public void Execute(OpenDocumentFromWebCommand command)
    {
        _log.LogDebug("Open document from web for {0}", command.SelfLink);

        // Any status other than Available counts as offline, so the request is dropped rather than
        // queued for later.
        if (_networkMonitor.Status == NetworkStatus.Available)
        {
            _queue.Enqueue(command.SelfLink);
        }
        else
        {
            _log.LogDebug("Application is offline. Cancelling open document {0}", command.SelfLink);
            _messenger.Publish(new DocumentOpenSkippedDueToDisconnectionEvent());
        }
    }

    /// <summary>
    /// Compensation takes no action, so a link already queued is not removed after a failure.
    /// </summary>
    public void Compensate(OpenDocumentFromWebCommand command, CommandFailureReason failureReason)
    {
        //IGNORE
    }
}
