using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents;

/// <summary>
///     This class is responsible for processing the download queue for the new hot folder
/// </summary>
public class DownloadQueueWatcher : IDownloadQueueWatcher
{
    private readonly ICommandProcessor _commandProcessor;
    private readonly IDownloadQueueStore _downloadQueue;
    private readonly ILogger _log;

    /// <summary>
    ///     Create an instance of DownloadQueueWatcher
    /// </summary>
    /// <param name="commandProcessor"></param>
    /// <param name="logger"></param>
    /// <param name="downloadQueue"></param>
    public DownloadQueueWatcher(ICommandProcessor commandProcessor, IVelnelorDesktopLogger logger,
        IDownloadQueueStore downloadQueue)
    {
        _commandProcessor = commandProcessor;
        _log = logger.GetLog<DownloadQueueWatcher>();
        _downloadQueue = downloadQueue;
    }

    /// <summary>
    ///     Process the queue for the download folder, if there is an item it will send a command u take care of the file
    /// </summary>
    public void ProcessDownloadQueue()
    {
        _log.Trace("Start processing");
        var fileToProcess = _downloadQueue.PickFirstPendingItemInQueue();
        if (fileToProcess is null)
        {
            return;
        }

        _log.LogDebug($"Send OpenDocumentCommand for {fileToProcess.SelfLink}");
        // The item is marked Downloading before the command is sent, so a later tick does not pick
        // the same item again.
        _downloadQueue.UpdateStatus(fileToProcess.SelfLink, VelnelorDocumentToDownloadStatus.Downloading);
        // SelfLink is stored as a string; a malformed value makes the Uri constructor throw here.
        var command = new OpenDocumentCommand(new Uri(fileToProcess.SelfLink), fileToProcess.ReadOnly);
        _commandProcessor.Send(command);
        _log.Trace("Stop processing");
    }
}
