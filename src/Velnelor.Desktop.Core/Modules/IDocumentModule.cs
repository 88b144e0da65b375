/*
 * Document operations keyed by Uri: fetching a DocumentTuple, optionally read-only, locking and
 * unlocking by self link, and reading version history from its link.
 */
using System;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandHandlers.Modules;

namespace Velnelor.Desktop.Core.Modules
{
    public interface IDocumentModule
    {
        DocumentTuple GetDocument(Uri documentUri);
        DocumentTuple GetDocument(Uri documentUri, bool readOnly);
        Document LockDocument(Uri documentSelfLink);
        void UnLockDocument(Uri documentSelfLink);
        VersionHistory GetVersionHistory(Uri versionHistoryLink);
    }
}
