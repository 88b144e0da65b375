/*
 * Tracks server-deleted documents by self link: mark one, query one, clear one, or clear all.
 */
using System;

namespace Velnelor.Desktop.Core.UI
{
    public interface IDeletedDocumentStore
    {
        void MarkAsDeleted(Uri selfLink);
        bool IsDeletedOnServer(Uri selfLink);
        void ClearDeletedStatus(Uri selfLink);
        void ClearAll();
    }
}
