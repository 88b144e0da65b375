/*
 * Turns hub events about a document being opened into two effects: an entry in the recent-files
 * store and a UIOpenEvent tagged with an analytic event type. The constructor subscribes four
 * handlers. Three of them map the event straight to an analytic type, and OnDownloadOpened first
 * works out the type from its flags. All of them funnel into ProcessDocumentOpen. The
 * offline-click handler differs: it first resolves the document from the metadata store on a
 * thread-pool thread, then opens it through the URL opener and sends an AddRecentItemCommand to
 * the command processor.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.EventSubscribers;

public class DocumentEventSubscriber : IDocumentEventSubscriber
{
    private readonly IMessageHub _hub;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IRecentFileStore _recentFileStore;
    private readonly IMetaDataStore _metaDataStore;
    private readonly IUrlOpener _urlOpener;
    /// <summary>
    /// Logger is created once per instance from the shared logger factory and is used only by the
    /// offline-open failure path.
    /// </summary>
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<DocumentEventSubscriber>();

    public DocumentEventSubscriber(IMessageHub hub,
        ICommandProcessor commandProcessor,
        IRecentFileStore recentFileStore,
        IMetaDataStore metaDataStore,
        IUrlOpener urlOpener)
    {
        _hub = hub;
        _commandProcessor = commandProcessor;
        _recentFileStore = recentFileStore;
        _metaDataStore = metaDataStore;
        _urlOpener = urlOpener;
        // Subscriptions are made in the constructor, so the handlers run as soon as the object is
        // built. Each handler is matched to its event type by the hub.
        _hub.Subscribe<DocumentDownloadOpenedEvent>(OnDownloadOpened);
        _hub.Subscribe<DocumentDownloadAsReadOnlyNotEditPermissionsEvent>(OnDownloadReadOnlyNotEditPermissions);
        _hub.Subscribe<DocumentDownloadReadOnlyNotEditAsLockedEvent>(OnDownloadReadOnlyNotEditLock);
        _hub.Subscribe<OfflineFileClickedEvent>(OnOfflineFileClicked);
    }

    /// <summary>
    /// A download that had to open read-only because someone else holds the lock is recorded with
    /// the locked-by-another-user analytic type.
    /// </summary>
    private void OnDownloadReadOnlyNotEditLock(DocumentDownloadReadOnlyNotEditAsLockedEvent evt)
    {
        ProcessDocumentOpen(AnalyticEventType.DesktopLockedByAnotherUserWhenDownloading, evt.DocumentSelfLink, evt.FileName, evt.WebLink,
            evt.FileSize, evt.FileExtension);
    }

    private void OnDownloadReadOnlyNotEditPermissions(DocumentDownloadAsReadOnlyNotEditPermissionsEvent evt)
    {
        ProcessDocumentOpen(AnalyticEventType.DesktopOpenedAsReadOnlyNotEditPermissions, evt.DocumentSelfLink, evt.FileName,
            evt.WebLink,
            evt.FileSize, evt.FileExtension);
    }

    /// <summary>
    /// Picks one of six analytic types from three flags. ChangedToReadOnly is read only on the
    /// read-only branch, and ChangedToEdit only on the edit branch. For example, ReadOnly=true,
    /// AlreadyDownloaded=true and ChangedToReadOnly=false gives DesktopOpenReadOnlyAlreadyOnDisk,
    /// while ReadOnly=false and AlreadyDownloaded=false gives DesktopOpenEdit.
    /// </summary>
    private void OnDownloadOpened(DocumentDownloadOpenedEvent evt)
    {
        // The default value is always replaced, because every branch of the if/else below assigns
        // eventType.
        var eventType = default(AnalyticEventType);

        if (evt.ReadOnly)
        {
            if (!evt.AlreadyDownloaded)
                eventType = AnalyticEventType.DesktopOpenReadOnly;
            else if (evt.ChangedToReadOnly)
                eventType = AnalyticEventType.DesktopChangedToReadOnly;
            else
                eventType = AnalyticEventType.DesktopOpenReadOnlyAlreadyOnDisk;
        }
        else
        {
            if (!evt.AlreadyDownloaded)
                eventType = AnalyticEventType.DesktopOpenEdit;
            else if (evt.ChangedToEdit)
                eventType = AnalyticEventType.DesktopChangedToEdit;
            else
                eventType = AnalyticEventType.DesktopOpenEditAlreadyOnDisk;
        }


        ProcessDocumentOpen(eventType, evt.FileSelfLink, evt.FileName, evt.WebLink,
            evt.FileSize, evt.FileExtension);
    }

    private void OnOfflineFileClicked(OfflineFileClickedEvent obj)
    {
        // The metadata lookup and URL opening run on a thread-pool thread, so the hub's publishing
        // thread is not blocked. Nothing awaits the task, so a failure is logged and reported here.
        Task.Run(() =>
        {
            try
            {
                // Throws UriFormatException if OfflineFileUri is not an absolute URI. The returned
                // document and its Workspace are dereferenced with no null check; a missing one ends
                // in the catch below.
                var velnelorDocument = _metaDataStore.GetVelnelorDocumentFor(new Uri(obj.OfflineFileUri));

                // The recent-file update and the UIOpenEvent happen before the file is actually
                // opened, so a later failure in OpenOfflineUri leaves both in place.
                ProcessDocumentOpen(AnalyticEventType.DesktopOpenedOffline, velnelorDocument.SelfLink,
                    velnelorDocument.Title, velnelorDocument.DocumentWebLink, velnelorDocument.Size, velnelorDocument.Extension);

                _urlOpener.OpenOfflineUri(obj.OpenReadOnly, velnelorDocument);


                var commandReference = new AddRecentItemCommand(velnelorDocument.SelfLink, velnelorDocument.Title,
                    velnelorDocument.ContentType, velnelorDocument.Workspace.Title, velnelorDocument.Extension);
                _commandProcessor.Send(commandReference);
            }
            catch (Exception exception)
            {
                _log.LogError(exception, "Opening offline file {0} failed", obj.OfflineFileUri);
                // The error event carries no payload. It leads to the generic "Sorry something
                // went wrong" notification shown by NotificationEventSubscriber.
                _hub.Publish(new DocumentDownloadUnknownErrorEvent(null));
            }
        });
    }

    /// <summary>
    /// Shared by all four handlers; on the offline path it runs on the thread-pool thread rather
    /// than the hub's thread. A file already in the recent store keeps its existing DeleteLink,
    /// while a new one gets a null DeleteLink. OpenedAt is stamped in UTC. The store is updated
    /// before UIOpenEvent is published.
    /// </summary>
    private void ProcessDocumentOpen(AnalyticEventType eventType, Uri fileSelfLink, string fileName, Uri webLink,
        long fileSize, string fileExtension)
    {
        Uri recentItemDeleteLink = null;
        var recentFile = _recentFileStore.Get(fileSelfLink);
        if (recentFile != null) recentItemDeleteLink = recentFile.DeleteLink;
        var recentDoc = new RecentDocument
        {
            SelfLink = fileSelfLink,
            OpenedAt = DateTime.UtcNow,
            FileName = fileName,
            WebLink = webLink,
            FileSize = fileSize,
            Extension = fileExtension,
            DeleteLink = recentItemDeleteLink
        };
        _recentFileStore.AddOrUpdateRecentFile(recentDoc);
        _hub.Publish(new UIOpenEvent(fileSelfLink, fileSize, fileExtension, eventType));
    }
}
