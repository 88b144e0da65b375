/*
 * Adds writes to the metadata reader: saving or updating files and documents, updating single
 * groups of fields, and flushing metadata in full, selectively, or for one file path or document
 * Uri.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data;

public interface IMetaDataStore : IMetaDataStoreReader
{
    DesktopFile SaveOrUpdate(DesktopFile file);

    void UpdateFileContentsFields(DesktopFile file, FileInfoAbstraction fileInfoAbstraction);

    void UpdateFileLocationFields(DesktopFile file);
        
    /// <summary>
    /// Callers that omit updatePulse get true.
    /// </summary>
    Document SaveOrUpdate(Document documentFrom, bool updatePulse = true);

    void UpdateDesktopVersion(DesktopFile desktopFile, Document uploadedVersionDocument);

    void UpdateLastOpenedAsReadOnly(DesktopFile desktopFile, bool lastModeOfOpenWasReadOnly);
        
    bool IsMetadataStoreEmpty();
    void FlushMetadata();
    /// <summary>
    /// Takes the content directories and recent file uris that are to be kept.
    /// </summary>
    void FlushExcept(IEnumerable<string> contentDirectoriesNotDeleted, IEnumerable<string> recentFileUris);

    void FlushDesktopMetadata(string filePath);
    void FlushVelnelorMetadata(Uri documentUri);

    /// <summary>
    /// Marked Obsolete, so any call raises a build warning; it takes the recent-file and
    /// offline-file stores as inputs.
    /// </summary>
    [Obsolete]
    void MigrateAnyExistingOldSchema(IRecentFileStore recentFileStore, IOfflineFileStore offlineFileStore);
}
