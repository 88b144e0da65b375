/*
 * Mirrors most members of IJavascriptAdaptor as tasks: each query resolves to its data as a
 * string, commands and the page-ready signal return plain tasks, and every async member takes an
 * optional cancellation token that defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Adapters
{
    public interface IAsyncJavascriptAdaptor
    {
        /// <summary>
        /// Each query resolves to a single string payload, and the caller parses it.
        /// </summary>
        Task<string> GetRecentsAsync(CancellationToken cancellationToken = default);
        Task<string> GetBookmarksAsync(CancellationToken cancellationToken = default);
        Task<string> GetAllWorkspacesAsync(CancellationToken cancellationToken = default);
        Task<string> GetDocumentAsync(string selfLink, CancellationToken cancellationToken = default);
        Task<string> GetWorkspacesForBrowseAsync(CancellationToken cancellationToken = default);
        Task<string> GetFolderContentsAsync(string folderUri, CancellationToken cancellationToken = default);
        Task<string> GetUserDataAsync(CancellationToken cancellationToken = default);
        Task<string> GetLastBrowsedLocationAsync(CancellationToken cancellationToken = default);
        Task<string> GetSettingsModelAsync(CancellationToken cancellationToken = default);
        Task<string> GetAboutDataAsync(CancellationToken cancellationToken = default);
        Task<string> GetVersionEnvironmentDataAsync(CancellationToken cancellationToken = default);
        Task<string> SearchAsync(string searchTerm, CancellationToken cancellationToken = default);
        
        // Command methods
        Task RunCommandAsync(string operation, string uri, string actionedFrom, CancellationToken cancellationToken = default);
        
        // System methods
        Task PageReadyAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// IsDebug is the only member that stays synchronous, so a caller can check it without
        /// awaiting.
        /// </summary>
        bool IsDebug();
    }
}
