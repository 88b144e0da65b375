/*
 * Watches a directory tree for file changes and forwards each change to subscribers of Changed,
 * logging it at debug level first; Start must run before StopWatching.
 */
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace Velnelor.Desktop.Mac.UI
{
    public class FileSystemWatcher : IFileSystemWatcher
    {
        private readonly ILogger _log= VelnelorDesktopLogger.GetALog<FileSystemWatcher>();

        /// <summary>
        /// Null until Start runs and again after Dispose, so StopWatching needs Start to have been
        /// called.
        /// </summary>
        private System.IO.FileSystemWatcher _fileWatcher;

        public event FileSystemEventHandler Changed;

        public void Start(string path)
        {
            _fileWatcher = new System.IO.FileSystemWatcher {
                Path = path,
                IncludeSubdirectories = true
            };

            // The handler is attached before raising is enabled, so the first change is not
            // missed.
            _fileWatcher.Changed += ReceivedChanged;

            // Only Changed is subscribed; creations, deletions and renames are not forwarded.
            _fileWatcher.NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.LastWrite | NotifyFilters.Attributes | NotifyFilters.Security;

            // A larger buffer lets more pending notifications queue before overflowing.
            _fileWatcher.InternalBufferSize = 20000; // default is 8192

            _fileWatcher.EnableRaisingEvents = true;
        }

        public void StopWatching()
        {
            _fileWatcher.EnableRaisingEvents = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {

            if (disposing)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }

            }
        }

        private void ReceivedChanged(object sender, FileSystemEventArgs e)
        {
            _log.LogDebug($"Changed:{e.ChangeType} fp: {e.FullPath} f:{e.Name} nf:{_fileWatcher.NotifyFilter}");
            // Passes on the inner watcher as sender, not this wrapper.
            this.Changed?.Invoke(sender, e);
        }
    }
}
