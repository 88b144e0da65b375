/*
 * Makes a document available offline. It subscribes to push updates for the document, records it
 * in the offline file store, downloads its content if needed and publishes one of three outcome
 * events. The document module supplies the server document and any existing local desktop file,
 * and the local one, or a mapping of the server one, is what the content manager downloads into.
 * Permission and deleted errors become a DocumentRemoveOfflineCommand. Compensation cancels the
 * download counter and flushes local metadata that is no longer valid.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Data.Mappers;
using Microsoft.Extensions.Logging;

#nullable enable
namespace Velnelor.Desktop.Core.CommandHandlers;

public class OfflineDocumentCommandHandler : RetryableHandler<OfflineDocumentCommand>
{
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IMetaDataStore _metadataStore;
    private readonly IContentManager _contentManager;
    private readonly IOfflineFileStore _offlineFileStore;
    private readonly ILogger _log;
    private readonly ILocalEventStore _localEventsStore;
    private readonly IVelnelorApiPushFacade _velnelorApiPushFacade;
    private readonly IMessageHub _tinyMessengerHub;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IDocumentModule _documentModule;

    public OfflineDocumentCommandHandler(
        IVelnelorApiFacade apiFacade,
        IVelnelorDesktopLogger logger,
        IMetaDataStore metadataStore,
        IContentManager contentManager,
        ILocalEventStore localEventsStore,
        IMessageHub tinyMessengerHub,
        IConfiguration configuration,
        IOfflineFileStore offlineFileStore,
        IVelnelorApiPushFacade velnelorApiPushFacade,
        ICommandProcessor commandProcessor,
        IDocumentModule documentModule)
        : base(logger, configuration)
    {
        _apiFacade = apiFacade;
        _metadataStore = metadataStore;
        _contentManager = contentManager;
        _offlineFileStore = offlineFileStore;
        _localEventsStore = localEventsStore;
        _velnelorApiPushFacade = velnelorApiPushFacade;
        _commandProcessor = commandProcessor;
        _documentModule = documentModule;
        _tinyMessengerHub = tinyMessengerHub;
        _log = logger.GetLog<OfflineDocumentCommandHandler>();
    }

    protected override void OnExecute(OfflineDocumentCommand command)
    {
        _log.LogDebug("Getting offline file " + command.DocumentUri);

        // The subscription is made first, before any lookup, so it is in place even when the
        // document has no content link or the download later fails.
        _velnelorApiPushFacade.SubscribeDocumentUpdateFor(command.DocumentUri);

        var docinfo = _documentModule.GetDocument(command.DocumentUri);
        var velnelorDocument = docinfo.Document;
        // When no desktop file exists yet, the server document is mapped into a new local record.
        var localDocument = docinfo.DesktopFile ?? velnelorDocument.Map();

        // Without a content link there is nothing to download. The document is recorded for
        // online-only viewing, and no event is published.
        if (velnelorDocument.ContentLink == null)
        {
            _log.LogInformation("Marking in store for viewer online only offline file {0}", command.DocumentUri);
            _offlineFileStore.AddOrUpdateOfflineFile(velnelorDocument.Map(command.OfflineItemUri));
            return;
        }

        // If the document is already stored under a different offline item link, that older entry
        // is removed before the current link is written.
        var existingOfflineDocStoreItem = _offlineFileStore.Get(command.DocumentUri);
        if (existingOfflineDocStoreItem != null &&
            existingOfflineDocStoreItem.SelfLink != command.OfflineItemUri)
        {
            _offlineFileStore.RemoveOfflineFileByOfflineUri(existingOfflineDocStoreItem.SelfLink);
        }

        // This is checked before the add below, so it reflects whether the document was offline
        // before this command. Matching uses the document self link across all stored offline
        // files.
        var wasOffline = _offlineFileStore.GetOfflineFiles()
           .Any(of => of.DocumentSelfLink == velnelorDocument.SelfLink);

        _log.LogInformation("Marking in store for offline file " + command.DocumentUri + " was offline " + wasOffline);
        _offlineFileStore.AddOrUpdateOfflineFile(velnelorDocument.Map(command.OfflineItemUri));
	    _log.LogDebug("About to download offline docUri:{0} hudd:version:{3} desktop version:{1} fp:{2} existed:{4}", command.DocumentUri, localDocument.Version, localDocument.FilePath, velnelorDocument.Version, docinfo.DesktopFile != null);
	    var onDisk = _contentManager.DownloadIfNeeded(localDocument, velnelorDocument, _apiFacade, _localEventsStore,
            DownloadReasonTypes.OfflineFile);
	    _log.LogInformation("Was on disk offline file " + command.DocumentUri + " onDisk: " + onDisk);

	    // The outcome sets the event. A document that was not offline before gets
	    // OfflineDocumentAvailableEvent whatever onDisk says. One already offline gets
	    // NewContentDownloaded when onDisk is false and OnDiskDownloaded when it is true.
	    if (!wasOffline)
        {
            _tinyMessengerHub.Publish(new OfflineDocumentAvailableEvent(localDocument.Map(), localDocument.Title));
            return;
        }

        if (!onDisk)
        {
            _tinyMessengerHub.Publish(new OfflineDocumentNewContentDownloadedEvent(localDocument.Map(), localDocument.Title));
            return;
        }

        _tinyMessengerHub.Publish(new OfflineDocumentOnDiskDownloadedEvent(localDocument.Map(), localDocument.Title));
    }

    /// <summary>
    /// A permission failure sends a removal command that carries the offline item link as
    /// OfflineSelfLink.
    /// </summary>
    protected override void OnVelnelorPermissionException(OfflineDocumentCommand command)
    {
        _commandProcessor.Send(new DocumentRemoveOfflineCommand(command.DocumentUri)
        {
            OfflineSelfLink = command.OfflineItemUri
        });
    }

    /// <summary>
    /// Conflicts take no action here.
    /// </summary>
    protected override void OnVelnelorConflictException(OfflineDocumentCommand command)
    {
        //ignore
    }

    /// <summary>
    /// A deleted document is handled exactly like a lost permission.
    /// </summary>
    protected override void OnVelnelorDeletedException(OfflineDocumentCommand command)
    {
        _commandProcessor.Send(new DocumentRemoveOfflineCommand(command.DocumentUri)
        {
            OfflineSelfLink = command.OfflineItemUri
        });
    }

    /// <summary>
    /// Cancels the document's download tracking, then flushes the metadata of every local file for
    /// this document that fails IsValidInstore, keyed by file path.
    /// </summary>
    protected override void OnCompensation(OfflineDocumentCommand command, CommandFailureReason failureReason)
    {
        _contentManager.CancelDownloadOnTrafficCounter(command.DocumentUri);

        foreach (var desktopDocument in _metadataStore.GetDesktopFilesFor(command.DocumentUri)
           .Where(desktopDocument => !desktopDocument.IsValidInstore()))
        {
            _log.LogInformation("Flushing " + desktopDocument.FilePath);
            _metadataStore.FlushDesktopMetadata(desktopDocument.FilePath!);
        }
    }
}
