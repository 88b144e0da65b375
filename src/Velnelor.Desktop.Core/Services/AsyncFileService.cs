/*
 * Puts file and directory access behind IAsyncFileService. Text, bytes and lines go straight to
 * the File async methods, which create or overwrite the target; copying and opened streams use
 * asynchronous FileStreams that share one buffer size. Move, delete, exists, info and directory
 * calls run synchronously after one cancellation check and return a completed task, so their IO
 * errors are thrown straight from the call instead of through the task.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// File and directory operations over the System.IO async APIs; operations that have no async
    /// form in System.IO (move, delete, exists, directory calls) run directly.
    /// </summary>
    public class AsyncFileService : IAsyncFileService
    {
        /// <summary>
        /// Used both as the FileStream buffer and as the CopyToAsync chunk size.
        /// </summary>
        private const int BufferSize = 81920;

        public Task<string> ReadAllTextAsync(string filePath, CancellationToken cancellationToken = default)
        {
            return File.ReadAllTextAsync(filePath, cancellationToken);
        }

        public Task WriteAllTextAsync(string filePath, string content, CancellationToken cancellationToken = default)
        {
            return File.WriteAllTextAsync(filePath, content, cancellationToken);
        }

        public Task<byte[]> ReadAllBytesAsync(string filePath, CancellationToken cancellationToken = default)
        {
            return File.ReadAllBytesAsync(filePath, cancellationToken);
        }

        public Task WriteAllBytesAsync(string filePath, byte[] content, CancellationToken cancellationToken = default)
        {
            return File.WriteAllBytesAsync(filePath, content, cancellationToken);
        }

        public async Task CopyFileAsync(string sourceFile, string destinationFile, bool overwrite = false, CancellationToken cancellationToken = default)
        {
            // The source stays readable by others during the copy, while the destination is opened
            // with FileShare.None, so nothing else can open it until both streams are disposed.
            await using var source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true);
            // CreateNew throws IOException when the destination exists and overwrite is false.
            await using var destination = new FileStream(destinationFile, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, BufferSize, true);
            // A copy cancelled midway leaves the destination holding whatever was written so far.
            await source.CopyToAsync(destination, BufferSize, cancellationToken).ConfigureAwait(false);
        }

        public Task MoveFileAsync(string sourceFile, string destinationFile, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The two-argument File.Move throws when the destination already exists.
            File.Move(sourceFile, destinationFile);
            return Task.CompletedTask;
        }

        public Task DeleteFileAsync(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // File.Delete does not throw when the file is missing, only when its directory is.
            File.Delete(filePath);
            return Task.CompletedTask;
        }

        public Task<bool> FileExistsAsync(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(File.Exists(filePath));
        }

        public Task<FileInfo> GetFileInfoAsync(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // No IO takes place here; for a missing path the FileInfo only reports Exists as
            // false.
            return Task.FromResult(new FileInfo(filePath));
        }

        public Task<IEnumerable<string>> GetFilesAsync(string directoryPath, string searchPattern = "*",
            SearchOption searchOption = SearchOption.TopDirectoryOnly, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // ToList enumerates now, so a missing directory throws from this call instead of later
            // during iteration.
            return Task.FromResult<IEnumerable<string>>(Directory.EnumerateFiles(directoryPath, searchPattern, searchOption).ToList());
        }

        public Task CreateDirectoryAsync(string directoryPath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Creating a directory that already exists does nothing.
            Directory.CreateDirectory(directoryPath);
            return Task.CompletedTask;
        }

        public Task<bool> DirectoryExistsAsync(string directoryPath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Directory.Exists(directoryPath));
        }

        public Task<Stream> OpenReadAsync(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The caller owns the stream and must dispose it.
            return Task.FromResult<Stream>(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, true));
        }

        public Task<Stream> OpenWriteAsync(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // FileMode.Create truncates an existing file; the caller owns and must dispose the
            // stream.
            return Task.FromResult<Stream>(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, true));
        }

        public IAsyncEnumerable<string> ReadLinesAsync(string filePath, CancellationToken cancellationToken = default)
        {
            // Lazy: the file is read as the caller enumerates, so errors surface during iteration.
            return File.ReadLinesAsync(filePath, cancellationToken);
        }

        public Task WriteLinesAsync(string filePath, IEnumerable<string> lines, CancellationToken cancellationToken = default)
        {
            return File.WriteAllLinesAsync(filePath, lines, cancellationToken);
        }
    }
}
