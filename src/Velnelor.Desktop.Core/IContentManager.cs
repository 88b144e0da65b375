/*
 * Contract for local document content. It downloads when needed using an API facade and an event
 * store, copies content to new paths, makes unique file paths and sets content hashes. It also
 * checks for files on disk, deletes everything except a list or purges, and cancels downloads.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Core;

public interface IContentManager
{
    /// <summary>
    /// When the caller leaves out reason, it is DownloadReasonTypes.General.
    /// </summary>
    bool DownloadIfNeeded(DesktopFile desktopFile, Document document, IVelnelorApiFacade apiCaller, ILocalEventStore localEventsStore, DownloadReasonTypes reason = DownloadReasonTypes.General);

    void CopyContentFor(DesktopFile file, string newFilePath, ILocalEventStore localEventsStore, Document readOnlyAtDestination);

    string GetNewUniqueFilePathFor(string fileName);

    void SetContentHash(DesktopFile desktopFile);

    bool HasFilePathAndDocumentOnDisk(string filePath);

    List<string> DeleteAllExcept(IEnumerable<string> excludedFiles);
    void Purge();
    void DeleteDocumentAndMetaDataIfNoEvents(Uri documentUri, ILocalEventStore localEventsStore);
    void CancelDownloadOnTrafficCounter(Uri documentUri);
}
