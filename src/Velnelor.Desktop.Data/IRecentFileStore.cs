/*
 * Declares storage for recently used documents keyed by document Uri, with lookups by age in days,
 * single deletes, bulk flushing and pruning to a given set of self links.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data;

public interface IRecentFileStore
{
    IEnumerable<RecentDocument> GetRecentFiles();
    IEnumerable<RecentDocument> GetLatestRecentFiles(int ageInDays);
    void AddOrUpdateRecentFile(RecentDocument recentFile);
    void FlushAll();
    void Delete(Uri documentUri);
    void DeleteAllRecentExcept(IEnumerable<Uri> selfLinks);
    RecentDocument Get(Uri documentSelfLink);
}
