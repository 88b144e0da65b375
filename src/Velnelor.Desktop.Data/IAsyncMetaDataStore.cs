/*
 * Declares asynchronous access to cached document metadata. It covers recent documents, bookmarks,
 * a full listing, term search and lookup of one document by self link. Recents and bookmarks can
 * be added, and bookmarks can also be removed by self link. Every method takes an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Data;

public interface IAsyncMetaDataStore
{
    /// <summary>
    /// When the caller gives no count, the count defaults to 50.
    /// </summary>
    Task<IEnumerable<Document>> GetRecentsAsync(int count = 50, CancellationToken cancellationToken = default);
    Task<IEnumerable<Document>> GetBookmarksAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<Document>> GetAllDocumentsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<Document>> SearchDocumentsAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<Document> GetDocumentAsync(string selfLink, CancellationToken cancellationToken = default);
    Task AddToRecentsAsync(Document document, CancellationToken cancellationToken = default);
    Task AddBookmarkAsync(Document document, CancellationToken cancellationToken = default);
    Task RemoveBookmarkAsync(string selfLink, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// RefreshAsync and ClearAsync take no arguments beyond the token, so the store decides what
    /// they reload or empty.
    /// </summary>
    Task RefreshAsync(CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
}
