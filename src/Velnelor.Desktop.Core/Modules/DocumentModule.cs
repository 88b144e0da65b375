using System.Net;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Modules;

public class DocumentModule(
    IVelnelorApiFacade apiCaller,
    IMetaDataStore metadataStore,
    ICommandProcessor commandProcessor,
    IFileSystemWrapper fileSystemWrapper)
    : IDocumentModule
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<DocumentModule>();

    public DocumentTuple GetDocument(Uri documentUri, bool readOnly)
    {
        // Prefers a desktop file matching the requested read-only mode and falls back to any
        // latest copy of the document.
        var desktopFile = metadataStore.GetLatestDesktopFileFor(documentUri, readOnlyMode: readOnly) ?? metadataStore.GetLatestDesktopFileFor(documentUri);
        return SelectLatestDocumentVelnelorOrDesktop(documentUri, desktopFile);
    }

    public DocumentTuple GetDocument(Uri documentUri)
    {
        var desktopFile = metadataStore.GetLatestDesktopFileFor(documentUri);
        return SelectLatestDocumentVelnelorOrDesktop(documentUri, desktopFile);
    }

    /// <summary>
    /// Always returns fresh metadata: on success, on a lock conflict (opened read-only) and on
    /// deletion the document is fetched again.
    /// </summary>
    public Document LockDocument(Uri documentSelfLink)
    {
        var document = metadataStore.GetVelnelorDocumentFor(documentSelfLink);
        try
        {
            _log.LogDebug("Requesting lock for document {0} file {1} from {2}", document.SelfLink, document.Title, document.LockCreateLink);
            apiCaller.Lock(document.LockCreateLink!);
            document = GetDocument(document.SelfLink!).Document;
        }
        catch (VelnelorConflictException)
        {
            _log.LogDebug("Tried lock for document {0} file {1} found conflict. Opening as ReadOnly", document.SelfLink, document.Title);

            // We have a conflict, files is already locked, so open it as read only
            document = GetDocument(document.SelfLink!).Document;
        }
        catch (VelnelorDeletedException ex)
        {
            VelnelorDesktopLogger.LogException(_log, ex, true);

            // Try to re-update the document & version so in worse case users see message that document is deleted
            // If file is deleted last version should be latest version that was stored. E.g. Not modified
            document = GetDocument(document.SelfLink!).Document;
        }

        return document;
    }

    public void UnLockDocument(Uri documentSelfLink)
    {
        var document = metadataStore.GetVelnelorDocumentFor(documentSelfLink);
        // The log text says lock but this path releases it.
        _log.LogDebug("Requesting lock for document {0} file {1} from {2}", document.SelfLink, document.Title, document.LockCreateLink);

        try
        {
            apiCaller.UnLock(document.UnlockLink()!);
        }
        catch (VelnelorDeletedException ex)
        {
            VelnelorDesktopLogger.LogException(_log, ex, true);

            // No file and no lock so do nothing, but need to get new version saying such
        }

        // The result is discarded; the call is made to refresh the cached metadata and remove
        // view-only copies.
        GetDocument(document.SelfLink!);
    }

    public VersionHistory? GetVersionHistory(Uri versionHistoryLink)
    {
        var vhr = apiCaller.Get<VersionHistoryResponse>(versionHistoryLink, null);
        // Any status other than 200, including 304, gives null rather than an error.
        if (vhr.Response.StatusCode == HttpStatusCode.OK)
        {
            return vhr.Entity!.Map();
        }
        return null;
    }

    /// <summary>
    ///     Try to retrieve the document from api
    ///     If we get a new version, merge data with local, merging metadata
    ///     and removing all local files if document is view only.
    ///     Select the latest version or desktopFile, latest version should
    ///     bee returned as we always update the cache when we retrieve data.
    /// </summary>
    private DocumentTuple SelectLatestDocumentVelnelorOrDesktop(Uri documentUri, DesktopFile? desktopFile)
    {
        // The cached last modified date is sent as the conditional date; with no cached document
        // none is sent, so a 304 should only follow a cached copy.
        var document = metadataStore.GetVelnelorDocumentFor(documentUri);
        Document docMap;
        DateTime? lastModified = document?.LastModifiedDate;

        var documentResult = apiCaller.Get<DocumentResponse>(documentUri, lastModified);
        if (documentResult.Response.StatusCode != HttpStatusCode.NotModified)
        {
            docMap = documentResult.Entity!.Map();
            if (documentResult.Response.LastModifiedDate != null)
                docMap.LastModifiedDate = documentResult.Response.LastModifiedDate.Value.ToUniversalTime();

            // The fresh document is saved before avatars and file removal, so later steps read the
            // new version from the store.
            metadataStore.SaveOrUpdate(docMap, true);

            foreach (var avatar in docMap.GetAvatarUris())
            {
                commandProcessor.Send(new GetUserAvatarCommand(avatar.Key, avatar.Value));
            }

            // A missing content link means view-online-only: every local copy is deleted and its
            // desktop metadata flushed, even when the file is already gone from disk.
            if (docMap.ContentLink == null)
            {
                _log.LogInformation("Removing all local copied of document {0} as it is view online only.", docMap.SelfLink);

                var desktopFiles = metadataStore.GetDesktopFilesFor(docMap.SelfLink!);
                foreach (var df in desktopFiles)
                {
                    if (fileSystemWrapper.FileExists(df.FilePath))
                    {
                        _log.LogDebug("Removing local file {0} for document {1}.", df.FilePath, docMap.SelfLink);
                        fileSystemWrapper.DeleteFile(df.FilePath);
                    }
                    metadataStore.FlushDesktopMetadata(df.FilePath); // Flush all desktop meta for this file
                }
            }
        }
        else
        {
            docMap = document;
        }

        // If we don't have the correct version in the desktop store, then null !!
        if (desktopFile != null && docMap.Version != desktopFile.Version)
            desktopFile = null;

        return new DocumentTuple { DesktopFile = desktopFile, Document = docMap };
    }
}
