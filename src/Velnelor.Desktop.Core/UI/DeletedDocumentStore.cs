using System;
using System.Collections.Concurrent;

namespace Velnelor.Desktop.Core.UI
{
    /// <summary>
    /// Thread-safe in-memory store for tracking documents known to be deleted on the server.
    /// </summary>
    public class DeletedDocumentStore : IDeletedDocumentStore
    {
        // Thread-safe dictionary: key = document SelfLink.AbsoluteUri, value = true if deleted
        private readonly ConcurrentDictionary<string, bool> _deletedDocuments = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Marks a document as deleted on the server.
        /// </summary>
        public void MarkAsDeleted(Uri selfLink)
        {
            if (selfLink == null) return;

            // Keys are absolute URIs compared without regard to case. For example, links that
            // differ only in the case of their host match the same entry.
            var key = GetKey(selfLink);
            // TryAdd leaves an existing entry alone, so marking a document twice is harmless.
            _deletedDocuments.TryAdd(key, true);
        }

        /// <summary>
        /// Checks if a document is marked as deleted on the server.
        /// </summary>
        public bool IsDeletedOnServer(Uri selfLink)
        {
            // A null link is never reported as deleted.
            if (selfLink == null) return false;

            var key = GetKey(selfLink);
            return _deletedDocuments.ContainsKey(key);
        }

        /// <summary>
        /// Removes a document from the deleted list.
        /// </summary>
        public void ClearDeletedStatus(Uri selfLink)
        {
            if (selfLink == null) return;

            var key = GetKey(selfLink);
            // Removing a link that was never marked does nothing.
            _deletedDocuments.TryRemove(key, out _);
        }

        /// <summary>
        /// Clears all deleted document statuses.
        /// </summary>
        public void ClearAll()
        {
            _deletedDocuments.Clear();
        }

        private static string GetKey(Uri selfLink)
        {
            return selfLink.AbsoluteUri;
        }
    }
}
