using System.IO;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// Interface for async file operations
    /// </summary>
    public interface IAsyncFileService
    {
        /// <summary>
        /// Reads all text from a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>File content as string</returns>
        Task<string> ReadAllTextAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes all text to a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="content">Text content to write</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task WriteAllTextAsync(string filePath, string content, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads all bytes from a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>File content as byte array</returns>
        Task<byte[]> ReadAllBytesAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes all bytes to a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="content">Byte content to write</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task WriteAllBytesAsync(string filePath, byte[] content, CancellationToken cancellationToken = default);

        /// <summary>
        /// Copies a file asynchronously
        /// </summary>
        /// <param name="sourceFile">Source file path</param>
        /// <param name="destinationFile">Destination file path</param>
        /// <param name="overwrite">Whether to overwrite existing file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task CopyFileAsync(string sourceFile, string destinationFile, bool overwrite = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Moves a file asynchronously
        /// </summary>
        /// <param name="sourceFile">Source file path</param>
        /// <param name="destinationFile">Destination file path</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task MoveFileAsync(string sourceFile, string destinationFile, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task DeleteFileAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if a file exists asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if file exists</returns>
        Task<bool> FileExistsAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets file information asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>File information</returns>
        Task<FileInfo> GetFileInfoAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all files in a directory asynchronously
        /// </summary>
        /// <param name="directoryPath">Path to the directory</param>
        /// <param name="searchPattern">Search pattern</param>
        /// <param name="searchOption">Search option</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Collection of file paths</returns>
        Task<IEnumerable<string>> GetFilesAsync(string directoryPath, string searchPattern = "*", 
            SearchOption searchOption = SearchOption.TopDirectoryOnly, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a directory asynchronously
        /// </summary>
        /// <param name="directoryPath">Path to the directory</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task CreateDirectoryAsync(string directoryPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks if a directory exists asynchronously
        /// </summary>
        /// <param name="directoryPath">Path to the directory</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if directory exists</returns>
        Task<bool> DirectoryExistsAsync(string directoryPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Opens a file for reading asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>File stream</returns>
        Task<Stream> OpenReadAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Opens a file for writing asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>File stream</returns>
        Task<Stream> OpenWriteAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads lines from a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Async enumerable of lines</returns>
        IAsyncEnumerable<string> ReadLinesAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes lines to a file asynchronously
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        /// <param name="lines">Lines to write</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task</returns>
        Task WriteLinesAsync(string filePath, IEnumerable<string> lines, CancellationToken cancellationToken = default);
    }
}
