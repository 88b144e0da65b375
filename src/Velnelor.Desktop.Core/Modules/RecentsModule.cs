/*
 * Reconciles the stored list of recent documents with a list from the server, matching entries by
 * SelfLink. RefreshRecentsFromServer takes one snapshot of the store and runs update, remove, add
 * and optional re-fetch against it, in that order. Metadata is not fetched here: each
 * RefreshRecentDocumentCommand is handed to the command processor. Removals also publish a UI
 * deletion event and end push subscriptions for those documents.
 */
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Modules;

public class RecentsModule : IRecentsModule
{
    private readonly IRecentFileStore _recentFileStore;
    private readonly ICommandProcessor _commandProcessor;
    private readonly ILogger _log;
    private readonly IVelnelorApiPushFacade _apiPushConnectionFacade;
    private readonly IMessageHub _tinyMessengerHub;

    public RecentsModule(IRecentFileStore recentFileStore, ICommandProcessor commandProcessor,
        IVelnelorDesktopLogger logger, IVelnelorApiPushFacade apiPushConnectionFacade, IMessageHub tinyMessengerHub)
    {
        _recentFileStore = recentFileStore;
        _commandProcessor = commandProcessor;
        _apiPushConnectionFacade = apiPushConnectionFacade;
        _tinyMessengerHub = tinyMessengerHub;
        _log = logger.GetLog<RecentsModule>();
    }

    public void RefreshRecentsFromServer(IEnumerable<RecentDocument> recentItems, bool getExistingDocuments)
    {
        // The snapshot is materialised once, so the later steps all see the store as it was before
        // the deletes. Example: store {A, B} and server {B, C} updates B, removes A, sends a
        // command for C, and re-fetches B when requested.
        var recentFilesInStore = _recentFileStore.GetRecentFiles().ToList();

        UpdateExistingItems(recentFilesInStore, recentItems);
        RemoveDeletedRecents(recentFilesInStore, recentItems);
        AddNewRecentsItem(recentFilesInStore, recentItems);

        if (getExistingDocuments)
        {
            GetExistingItems(recentFilesInStore, recentItems);
        }
    }

    /// <summary>
    /// Sends one refresh command per stored entry, without comparing against any server list.
    /// </summary>
    public void RefreshLocalRecents()
    {
        var recentDocuments = _recentFileStore.GetRecentFiles().ToArray();

        _log.LogDebug("Getting latest metadata for {0} recent items", recentDocuments.Length);
        foreach (var doc in recentDocuments)
        {
            var command = new RefreshRecentDocumentCommand(doc.SelfLink, doc.OpenedAt, doc.DeleteLink);
            _commandProcessor.Send(command);
        }
    }

    private void RemoveDeletedRecents(IEnumerable<RecentDocument> recentFilesInStore,
        IEnumerable<RecentDocument> recentItems)
    {
        var documentsWithDeletedUpLinks = new List<Uri>();
        foreach (var file in recentFilesInStore)
        {
            // A stored entry missing from the server list counts as deleted for this user. Each
            // such entry is removed from the store and announced to the UI one at a time.
            if (!recentItems.Any(r => r.SelfLink == file.SelfLink))
            {
                documentsWithDeletedUpLinks.Add(file.SelfLink);
                _recentFileStore.Delete(file.SelfLink);
                _tinyMessengerHub.Publish(new UIDocumentDeletedEvent(file.SelfLink));
            }
        }

        // Unsubscribing is done in a single batch and is skipped when nothing was removed.
        if (documentsWithDeletedUpLinks.Any())
        {
            // We need to Unsubscribe to these documents, as they no longer exist for this user.
            _apiPushConnectionFacade.UnSubscribeDocumentUpdateFor(documentsWithDeletedUpLinks);
        }

        _log.LogDebug("Removed {0} recent items", documentsWithDeletedUpLinks.Count);
    }

    private void AddNewRecentsItem(IEnumerable<RecentDocument> recentFilesInStore,
        IEnumerable<RecentDocument> recentItems)
    {
        var count = 0;
        foreach (var item in recentItems)
        {
            // Checked against the pre-delete snapshot, so only server items never stored before
            // produce a command.
            if (!recentFilesInStore.Any(x => x.SelfLink == item.SelfLink))
            {
                var command = new RefreshRecentDocumentCommand(item.SelfLink, item.OpenedAt, item.DeleteLink);
                _commandProcessor.Send(command);
                count++;
            }
        }

        _log.LogDebug("Added {0} new recent items", count);
    }

    private void UpdateExistingItems(IEnumerable<RecentDocument> recentFilesInStore,
        IEnumerable<RecentDocument> recentItems)
    {
        var count = 0;
        foreach (var item in recentItems)
        {
            // SingleOrDefault throws InvalidOperationException if the snapshot holds two entries
            // with the same SelfLink.
            var existingStoredFile = recentFilesInStore.SingleOrDefault(x => x.SelfLink == item.SelfLink);
            if (existingStoredFile == null)
            {
                continue;
            }

            // The store is written only when OpenedAt differs. DeleteLink is copied along with it,
            // but a changed DeleteLink alone triggers no write.
            if (existingStoredFile.OpenedAt != item.OpenedAt)
            {
                // opened date has changed - update this file
                existingStoredFile.OpenedAt = item.OpenedAt;
                existingStoredFile.DeleteLink = item.DeleteLink;
                _recentFileStore.AddOrUpdateRecentFile(existingStoredFile);
            }

            // The count includes every matched item, even ones that needed no write.
            count++;
        }

        _log.LogDebug("Updated {0} recent items already present", count);
    }

    private void GetExistingItems(IEnumerable<RecentDocument> recentFilesInStore, IEnumerable<RecentDocument> recentItems)
    {
        var count = 0;
        foreach (var item in recentItems)
        {
            var existingStoredFile = recentFilesInStore.SingleOrDefault(x => x.SelfLink == item.SelfLink);
            if (existingStoredFile == null)
            {
                continue;
            }

            // The command is built from the server item's values, not the stored entry's.
            var command = new RefreshRecentDocumentCommand(item.SelfLink, item.OpenedAt, item.DeleteLink);
            _commandProcessor.Send(command);
            count++;
        }

        _log.LogDebug("Getting latest metadata for {0} recent items", count);
    }
}
