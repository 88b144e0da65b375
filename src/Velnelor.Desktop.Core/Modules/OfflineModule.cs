/*
 * Keeps the local offline-file cache in step with the user's offline list on the server. Both
 * public methods read the user settings and request that list from the user's offline link,
 * sending the stored last-modified time. Each listed entry becomes an OfflineDocumentCommand, and
 * the command processor does the refresh and the download. RefreshOfflineFiles also drops local
 * entries that the server no longer lists and publishes an OfflineDocumentsRemovedEvent for them.
 * It then stores the new last-modified time for the next conditional request.
 */
using System.Net;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Modules;

public class OfflineModule(
    IUserSettingStore userSettingStore,
    IVelnelorApiFacade apiFacade,
    ICommandProcessor commandProcessor,
    IOfflineFileStore offlineFileStore,
    IMessageHub messageHub) : IOfflineModule
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<OfflineModule>();

    public void AddNewOfflineFile(Uri offlineLink)
    {
        var user = userSettingStore.Get();
        // Without a user or an offline link there is no list to query, so the add notification is
        // ignored.
        if (user == null || user.OfflineLink == null)
        {
            _log.LogDebug("Found item updating but not list {0}", offlineLink);
            return;
        }

        // This is a conditional request, so a 304 means the list has not changed since the stored
        // time, which is not expected right after an add notification.
        var result = apiFacade.Get<OfflineItemsResponse>(user.OfflineLink!, user.OfflineLastModifiedDate);
        if (result.Response.StatusCode != HttpStatusCode.NotModified)
        {
            var offlineItems = result.Entity!.Map();
            _log.LogInformation("Found {0} Offline files", offlineItems.OfflineFiles.Count());

            // Find the one that matches the offlineLink
            var matchingOfflineItem = offlineItems.OfflineFiles.SingleOrDefault(d => d.SelfLink == offlineLink);
            // SingleOrDefault returns null when no entry has this offline link, and then nothing
            // is sent; it throws if two entries share the link.
            if (matchingOfflineItem == null)
            {
                _log.LogDebug("Cannot find offline item in list {0}", offlineLink);
                return;
            }

            // Send command to refresh data and download content
            commandProcessor.Send(new OfflineDocumentCommand(matchingOfflineItem.DocumentSelfLink!, offlineLink));

            // The stored timestamp is not advanced here, so other additions and removals are
            // picked up by the next full refresh.
        }
        else
        {
            // This really should not happen
            _log.LogInformation("Unexpectedly offline list 304d after add message for {0}", offlineLink);
        }
    }

    public void RefreshOfflineFiles()
    {
        _log.LogDebug("RefreshOfflineFiles: Starting offline files refresh");
        var user = userSettingStore.Get();

        if (user == null)
        {
            _log.LogWarning("RefreshOfflineFiles: No desktop user found");
            return;
        }

        if (user.OfflineLink == null)
        {
            _log.LogInformation("RefreshOfflineFiles: Can't subscribe to offline files as user {0} has no offline link", user.SelfLink?.AbsoluteUri ?? "(null)");
            return;
        }

        // Get local offline cache
        var offlineLocalMetaDataDocuments = offlineFileStore.GetOfflineFiles().ToList();

        // Force the download of all the content if local cache is empty
        var lastModified = user.OfflineLastModifiedDate;
        // An empty local cache with a stored time would get a 304 and leave nothing to refresh, so
        // the time is dropped to force the full list; when local entries exist the stored time is
        // kept.
        if (offlineLocalMetaDataDocuments.Count == 0 && lastModified != null)
        {
            lastModified = null;
        }

        _log.LogDebug("RefreshOfflineFiles: Calling API at {0} with IMS {1}", user.OfflineLink, lastModified);

        IGetResponse<OfflineItemsResponse> result;
        DateTime? httpLastModified;
        // On any failure the method returns before the timestamp is written, so the next refresh
        // repeats the same conditional request.
        try
        {
            result = apiFacade.Get<OfflineItemsResponse>(user.OfflineLink!, lastModified);
            _log.LogDebug("RefreshOfflineFiles: API response status: {0}", result.Response.StatusCode);
        }
        catch (Exception ex)
        {
            _log.LogError("RefreshOfflineFiles: API call failed", ex);
            return;
        }

        OfflineDocumentList? offlineItems = null;
        if (result.Response.StatusCode != HttpStatusCode.NotModified)
        {
            // This is the server's Last-Modified value, which may be null, and it is what gets
            // passed to the settings store at the end.
            httpLastModified = result.Response.LastModifiedDate;
            offlineItems = result.Entity!.Map();
            _log.LogDebug("RefreshOfflineFiles: Found {0} offline files from API", offlineItems.OfflineFiles.Count());

            // Log each offline file from API
            foreach (var offlineFile in offlineItems.OfflineFiles)
            {
                _log.LogDebug("RefreshOfflineFiles: API offline file - DocLink: {0}, SelfLink: {1}", offlineFile.DocumentSelfLink, offlineFile.SelfLink);
            }

            // These are local entries whose document link appears nowhere in the server list; for
            // example, local {A, B} and server {B, C} give [A], and commands are later sent for B
            // and C.
            var offlineMetaDataDocsRemoved = offlineLocalMetaDataDocuments
                .Where(od => offlineItems.OfflineFiles.All(o => o.DocumentSelfLink != od.DocumentSelfLink))
                .Select(od => od.DocumentSelfLink!)
                .ToList();

            UnMarkNoLongerOfflineDocuments(offlineLocalMetaDataDocuments, offlineMetaDataDocsRemoved);
        }
        else
        {
            // Nothing changed on the server, so the stored time is written back unchanged and the
            // local cache supplies the documents to refresh.
            httpLastModified = user.OfflineLastModifiedDate;
            _log.LogInformation("Retrieved and parsed offline items - {0} {1}", result.Response.StatusCode, httpLastModified.ToDateTimeStringFromNullable());
        }

        var itemsToUpdate = offlineItems != null
            ? offlineItems.OfflineFiles.Select(od => new OfflineDocumentCommand( od.DocumentSelfLink!, od.SelfLink!))
            : offlineLocalMetaDataDocuments.Select(od => new OfflineDocumentCommand( od.DocumentSelfLink!, od.SelfLink!)).ToList();

        int count = 0;
        foreach (var item in itemsToUpdate)
        {
            count++;
            _log.LogDebug("Refreshing data/downloading content for {0}", item);
            commandProcessor.Send(item);
        }

        // This is reached only after a command has been handed to the processor for every item.
        userSettingStore.UpdateOfflineModifiedSince(httpLastModified);
    }

    /// <summary>
    /// Each removed document is deleted from the offline store first. Then one event is published
    /// carrying the full local OfflineDocument records for those links, not just the bare links; an
    /// empty removal list publishes nothing.
    /// </summary>
    private void UnMarkNoLongerOfflineDocuments(IEnumerable<OfflineDocument> offlineMetaDataDocuments, List<Uri> offlineFilesRemoved)
    {
        _log.LogDebug("Unmarking not offline files");
        foreach (var link in offlineFilesRemoved)
        {
            offlineFileStore.RemoveOfflineFileByDocumentUri(link);
        }

        if (offlineFilesRemoved.Any())
        {
            _log.LogDebug("Removing {0} offline files", offlineFilesRemoved.Count);
            // Uri's == operator compares the URI values, not the object references.
            var removedOfflineItems = offlineMetaDataDocuments.Where(o => offlineFilesRemoved.Any(u => u == o.DocumentSelfLink)).ToList();
            messageHub.Publish(new OfflineDocumentsRemovedEvent(removedOfflineItems));
        }
    }
}
