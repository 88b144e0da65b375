/*
 * Declares storage for offline documents, which can be reached either by document self link or by
 * offline Uri, with add-or-update, removal, a bulk flush and a migration step.
 */
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data;

public interface IOfflineFileStore
{
    IEnumerable<OfflineDocument> GetOfflineFiles();
    void AddOrUpdateOfflineFile(OfflineFileData documentExisting);
    void RemoveOfflineFileByDocumentUri(Uri selfLink);
    void RemoveOfflineFileByOfflineUri(Uri objectId);
    void FlushAll();
    void MigrateOfflineFiles();
    OfflineDocument Get(Uri documentSelfLink);
    OfflineDocument GetByOfflineUri(Uri offlineSelfLink);
}
