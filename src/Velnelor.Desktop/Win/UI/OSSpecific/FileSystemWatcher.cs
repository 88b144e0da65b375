/*
 * Wraps a System.IO.FileSystemWatcher that watches a directory tree, logs each change notification
 * it gets and re-raises it through its own Changed event. Start builds and enables the inner
 * watcher. StopWatching reads that watcher, so it needs Start to have run first. Dispose releases
 * the watcher and clears the field.
 */
using System;
using System.IO;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.OSSpecific
{
    public class FileSystemWatcher : IFileSystemWatcher, IDisposable
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<FileSystemWatcher>();

        /// <summary>
        /// Null until Start runs and again after Dispose.
        /// </summary>
        private System.IO.FileSystemWatcher _fileWatcher;

        public event FileSystemEventHandler Changed;

        public void Start(string path)
        {
            _fileWatcher = new System.IO.FileSystemWatcher
            {
                Path = path,
                IncludeSubdirectories = true,
            };

            // Only the inner Changed event is hooked; Created, Deleted and Renamed notifications
            // are never forwarded.
            _fileWatcher.Changed += ReceivedChanged;

            // Creation-time, last-write, attribute and security changes are the only kinds in the
            // filter; name changes are left out.
            _fileWatcher.NotifyFilter = NotifyFilters.CreationTime;
            _fileWatcher.NotifyFilter |= NotifyFilters.LastWrite;
            _fileWatcher.NotifyFilter |= NotifyFilters.Attributes;
            _fileWatcher.NotifyFilter |= NotifyFilters.Security;
            // Size in bytes of the buffer that queues notifications; a larger buffer holds more
            // changes that arrive in a burst.
            _fileWatcher.InternalBufferSize = 20000;

            _fileWatcher.EnableRaisingEvents = true;
        }

        public void StopWatching()
        {
            // Pauses notifications but keeps the watcher allocated; Dispose still has to release
            // it.
            _fileWatcher.EnableRaisingEvents = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && _fileWatcher != null)
            {
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }
        }

        private void ReceivedChanged(object sender, FileSystemEventArgs e)
        {
            _log.LogDebug(string.Format("Changed:{0} fp: {1} f:{2} nf:{3}", e.ChangeType, e.FullPath, e.Name, _fileWatcher.NotifyFilter));

            if (Changed != null)
            {
                // The sender passed on is the inner System.IO watcher, not this wrapper.
                Changed(sender, e);
            }
        }
    }
}
