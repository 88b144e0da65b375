/*
 * Declares an asynchronous cache of workspaces. RefreshAsync takes the full list to store. It is
 * read back whole, filtered by title or modification date, counted, checked for content or
 * cleared. The alias fixes Workspace to the Common.Model type used in every signature.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;
using SQLite;
using Workspace = Velnelor.Desktop.Common.Model.Workspace;

namespace Velnelor.Desktop.Data;

public interface IAsyncWorkspacesStore
{
    Task RefreshAsync(IEnumerable<Workspace> workspaces, CancellationToken cancellationToken = default);
    Task<IEnumerable<Workspace>> ReadAllAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<Workspace>> SearchByTitleAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<IEnumerable<Workspace>> GetModifiedSinceAsync(DateTime since, CancellationToken cancellationToken = default);
    Task<int> GetCountAsync(CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// HasDataAsync gives a yes-or-no answer, which is lighter for callers than GetCountAsync when
    /// only that is needed.
    /// </summary>
    Task<bool> HasDataAsync(CancellationToken cancellationToken = default);
}
