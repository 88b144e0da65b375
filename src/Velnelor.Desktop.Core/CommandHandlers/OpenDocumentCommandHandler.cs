/*
 * Opens a document for the user. It announces the open, loads server and local metadata, locks the
 * document for editing when allowed, downloads content if needed and passes everything to the
 * document opener. Afterwards it removes the document from the download queue, subscribes to its
 * push updates and adds it to recent items. Permission and deletion errors publish an error event
 * and then call DeleteDocumentAndMetaDataIfNoEvents, while conflicts and other errors only publish
 * events. Compensation clears the queue entry and cancels the download counter.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;
using TinyMessenger;

#nullable enable
namespace Velnelor.Desktop.Core.CommandHandlers;

public class OpenDocumentCommandHandler : RetryableHandler<OpenDocumentCommand>
{
    private readonly ILogger _log;
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IContentManager _contentManager;
    private readonly IOpenDocument _documentOpener;
    private readonly IVelnelorApiPushFacade _apiPushFacade;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IDownloadQueueStore _downloadQueueStore;
    private readonly ILocalEventStore _localEventsStore;
    private readonly IMessageHub _messageHub;
    private readonly IDocumentModule _documentModule;

    public OpenDocumentCommandHandler(
        IVelnelorApiFacade apiFacade,
        IVelnelorDesktopLogger logger,
        IDownloadQueueStore downloadQueueStore,
        IContentManager contentManager,
        ILocalEventStore localEventsStore,
        IMessageHub messageHub,
        IConfiguration configuration,
        IOpenDocument documentOpener,
        IVelnelorApiPushFacade apiPushFacade,
        ICommandProcessor commandProcessor,
        IDocumentModule documentModule)
        : base(logger, configuration)
    {
        _apiFacade = apiFacade;
        _downloadQueueStore = downloadQueueStore;
        _contentManager = contentManager;
        _localEventsStore = localEventsStore;
        _messageHub = messageHub;
        _documentOpener = documentOpener;
        _apiPushFacade = apiPushFacade;
        _commandProcessor = commandProcessor;
        _log = logger.GetLog<OpenDocumentCommandHandler>();
        _documentModule = documentModule;
    }

    protected override void OnExecute(OpenDocumentCommand command)
    {
        // This event is published asynchronously before any network call, so it goes out even if
        // the metadata fetch then fails.
        _messageHub.PublishAsync(new FileOpenedEvent(command.DocumentUri, command.Bag.Get(BagPropertyName.ActionedFrom)));

        _log.LogInformation("Downloading document metadata for Uri: {0}", command.DocumentUri);

        var response = _documentModule.GetDocument(command.DocumentUri, command.ReadOnly);
        var velnelorDoc = response.Document;
        var localDoc = GetDesktopDocument(response, command);
        // This is true when the stored flag is false or null and false only when it is true, so it
        // must be read before the next line overwrites the flag. A record freshly mapped in
        // GetDesktopDocument already holds command.ReadOnly, so a read-only open of a new version
        // gives false here.
        var wasPreviouslyReadOnly = localDoc.LastModeOfOpenWasReadOnly != true;
        // The flag is stored as read-only when the server marks the document unwritable or the
        // caller asked for read-only.
        localDoc.LastModeOfOpenWasReadOnly = !velnelorDoc.IsFileWritable() || command.ReadOnly;

        // A lock is taken only for an edit open of a writable document that offers a lock link.
        // The lock call's result replaces velnelorDoc for the rest of the method.
        if (!command.ReadOnly && velnelorDoc.IsFileWritable() && velnelorDoc.LockCreateLink != null)
            velnelorDoc = _documentModule.LockDocument(velnelorDoc.SelfLink);

        var onDisk = _contentManager.DownloadIfNeeded(localDoc, velnelorDoc, _apiFacade, _localEventsStore, DownloadReasonTypes.OpeningFile);

        // When content was not already on disk, listeners are told a download started, along with
        // this open's read-only flag.
        if (!onDisk)
        {
            _messageHub.Publish(new DocumentDownloadStartedEvent(localDoc, velnelorDoc, command.ReadOnly));
        }

        // Given how wasPreviouslyReadOnly is computed, this is true only when the stored flag was
        // true and this is an edit open of a writable document. With a stored true, ReadOnly false
        // and a writable document the result is true, while a stored null gives false.
        var wasReadOnlyNowEdit = wasPreviouslyReadOnly == false && command.ReadOnly == false && velnelorDoc.IsFileWritable();
        // This is true when the stored flag was false or null and this open is read-only.
        var wasEditNowReadOnly = wasPreviouslyReadOnly == true && command.ReadOnly == true;
        _log.LogDebug("Opening Document {0} on disk:{1} readOnly-Edit:{2} edit-ReadOnly:{3}", localDoc.SelfLink, onDisk, wasReadOnlyNowEdit, wasEditNowReadOnly);
        // The last argument requests edit mode whenever the command is not read-only, whatever
        // IsFileWritable returned.
        _documentOpener.OpenDocument(localDoc, velnelorDoc, onDisk, wasReadOnlyNowEdit, wasEditNowReadOnly, !command.ReadOnly);

        _log.LogDebug("GetDocument complete. Remove document {0} from queue.", command.DocumentUri);
        // The queue is keyed by the URI's string form, the same key OnCompensation removes.
        _downloadQueueStore.Remove(command.DocumentUri.ToString());

        _apiPushFacade.SubscribeDocumentUpdateFor(command.DocumentUri);
        _commandProcessor.Send(new AddRecentItemCommand(velnelorDoc.SelfLink, velnelorDoc.Title, velnelorDoc.ContentType, velnelorDoc.Workspace.Title, velnelorDoc.Extension));
    }

    /// <summary>
    /// A lost permission publishes DocumentDownloadUnauthorisedEvent and then runs the shared
    /// cleanup.
    /// </summary>
    protected override void OnVelnelorPermissionException(OpenDocumentCommand command)
    {
        PublishErrorEventAndCleanup(command, new DocumentDownloadUnauthorisedEvent(command.DocumentUri));
    }

    /// <summary>
    /// This takes the same cleanup path as a lost permission, with a deleted event.
    /// </summary>
    protected override void OnVelnelorDeletedException(OpenDocumentCommand command)
    {
        PublishErrorEventAndCleanup(command, new DocumentDownloadDeletedEvent(command.DocumentUri));
    }

    /// <summary>
    /// Conflicts and unknown errors only publish an event and leave local content untouched.
    /// </summary>
    protected override void OnVelnelorConflictException(OpenDocumentCommand command)
    {
        _messageHub.Publish(new DocumentDownloadConflictEvent(command.DocumentUri));
    }

    protected override void OnException(OpenDocumentCommand command)
    {
        _messageHub.Publish(new DocumentDownloadUnknownErrorEvent(command.DocumentUri));
    }

    /// <summary>
    /// It uses the same string key as the success path, so a failed open is removed from the queue
    /// too.
    /// </summary>
    protected override void OnCompensation(OpenDocumentCommand command, CommandFailureReason failureReason)
    {
        _log.LogDebug("Compensating by removing the document {0} from the DownloadQueueStore", command.DocumentUri);
        _downloadQueueStore.Remove(command.DocumentUri.ToString());
        _contentManager.CancelDownloadOnTrafficCounter(command.DocumentUri);
    }

    /// <summary>
    /// The stored desktop file is reused only when it exists and its version matches the server's.
    /// Otherwise a fresh record is mapped from the server document with this open's read-only mode,
    /// so a stored version 3 against a server version 4 gives a new record.
    /// </summary>
    private DesktopFile GetDesktopDocument(DocumentTuple result, OpenDocumentCommand command)
    {
        if (result.DesktopFile == null || result.DesktopFile.Version != result.Document.Version)
        {
            var map = result.Document.Map();
            map.LastModeOfOpenWasReadOnly = command.ReadOnly;
            return map;
        }

        _log.LogDebug("Already have content for document {0} file {1} version {2} size {3}", result.DesktopFile.SelfLink, result.DesktopFile?.FilePath,
                result.DesktopFile?.Version,
                result.DesktopFile!.SizeInBytesOnDiskOnDownload);

        return result.DesktopFile;
    }

    /// <summary>
    /// Publishes the given error event, asks the content manager to delete the document and its
    /// metadata when the event store allows, then publishes UIDocumentDeletedEvent.
    /// </summary>
    private void PublishErrorEventAndCleanup<T>(OpenDocumentCommand command, T? eventToPublish)
        where T : class, ITinyMessage
    {
        _messageHub.Publish(eventToPublish!);
        _contentManager.DeleteDocumentAndMetaDataIfNoEvents(command.DocumentUri, _localEventsStore);
        _messageHub.Publish(new UIDocumentDeletedEvent(command.DocumentUri));
    }
}
