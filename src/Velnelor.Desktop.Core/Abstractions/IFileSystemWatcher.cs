/*
 * Contract to watch a content path and raise Changed with standard file-system event arguments,
 * and to stop watching.
 */
using System;
using System.IO;

namespace Velnelor.Desktop.Core.Abstractions
{
    public interface IFileSystemWatcher : IDisposable
    {
        event FileSystemEventHandler Changed;

        void Start(string contentPath);

        void StopWatching();
    }
}
