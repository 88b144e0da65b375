/*
 * Refreshes recents either from server-supplied RecentDocument items, with a flag for existing
 * documents, or from local state.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.Modules
{
    public interface IRecentsModule
    {
        void RefreshRecentsFromServer(IEnumerable<RecentDocument> recentItems, bool getExistingDocuments);
        void RefreshLocalRecents();
    }
}
