/*
 * Watches the configured file store folder and records local file changes as FileSystemEvent
 * entries in the event store. A change is recorded only for a file with metadata and a content
 * hash, not last opened read-only, with a non-zero recorded download size, and whose size or write
 * time now differs from what was recorded at download. The constructor ensures the folder exists,
 * Observe attaches the handler and starts the watcher, and StopObserving stops and disposes it.
 * The handler catches and logs every exception, so a failure for one file never propagates back
 * into the watcher.
 */
using System;
using System.IO;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents;

/// <summary>
///     This class is responsible for observing local events being created.
///     It acts on them by recording them into our local event store.
/// </summary>
public class FileSystemEventObserver : IFileSystemEventObserver
{
    private readonly IFileSystemEventStore _fileSystemEventStore;
    private readonly IMetaDataStore _metaDataStore;
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly IFileSystemWatcher _fileSystemWatcher;
    private readonly string _contentPath;
    private readonly ILogger _log;


    public FileSystemEventObserver(IConfiguration configuration, IFileSystemEventStore fileSystemEventStore,
        IMetaDataStore metaDataStore, IVelnelorDesktopLogger logger, IFileSystemWrapper fileSystemWrapper,
        IFileSystemWatcher fileSystemWatcher)
    {
        _fileSystemEventStore = fileSystemEventStore;
        _metaDataStore = metaDataStore;

        _fileSystemWatcher = fileSystemWatcher;
        _contentPath = configuration.FileStoreFolderPath;
        _fileSystemWrapper = fileSystemWrapper;
        // Done in the constructor so the folder already exists when Observe passes it to the
        // watcher's Start.
        _fileSystemWrapper.CreateFolderIfNotExists(_contentPath);
        _log = logger.GetLog<FileSystemEventObserver>();
    }

    /// <summary>
    ///     Start observing for any changes in the local file system.
    /// </summary>
    public void Observe()
    {
        _log.LogDebug($"Observing:{_contentPath}");
        // The handler is attached before Start so that changes raised as soon as watching begins
        // are not missed.
        _fileSystemWatcher.Changed += OnFileChanged;

        _log.LogDebug("Starting watch of {0}", _contentPath);
        _fileSystemWatcher.Start(_contentPath);
    }

    /// <summary>
    ///     Stop observing. We should only do this when hot folder feature is off.
    /// </summary>
    public void StopObserving()
    {
        _fileSystemWatcher.StopWatching();
        // The observer disposes the watcher it was given, so that watcher instance should not be
        // started again afterwards.
        _fileSystemWatcher.Dispose();
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        _log.LogDebug("We have a change for {0} change {1} name:{2}", e.FullPath, e.ChangeType, e.Name);

        try
        {
            // Files with no metadata entry for their full path are not tracked by the application,
            // so their changes are dropped.
            var metadata = _metaDataStore.GetDesktopFileFor(e.FullPath);
            if (metadata is null)
            {
                _log.LogDebug("FSE detected. BUT NO metadata found for {0} change {1}", e.FullPath, e.ChangeType);
                return;
            }

            if (string.IsNullOrWhiteSpace(metadata.ContentHash))
            {
                //this is a download that has been to our local store but we havent finished downloading the content so we should "ignore this
                _log.LogDebug("FSE detected. BUT NO content hash found for {0} change {1}", e.FullPath, e.ChangeType );
                return;
            }
            if (metadata.LastModeOfOpenWasReadOnly)
            {
                // Changes to a file whose last open was read-only are never recorded as local
                // edits.
                _log.LogWarning("FSE detected. BUT readonly metadata found for {0} change {1}", e.FullPath, e.ChangeType);
                return;
            }

            if (metadata.SizeInBytesOnDiskOnDownload == 0)
            {
                // A recorded download size of zero is treated as a download still in progress;
                // note the log prints the size held in Velnelor, not the size on disk.
                _log.LogWarning("FSE detected. BUT still downloading metadata found for {0} change {1}, sizeHudd:{2}", e.FullPath, e.ChangeType, metadata.SizeInBytesInVelnelor);
                return;
            }

            var info = _fileSystemWrapper.GetFileInfo(e.FullPath);
            if (info is null)
            {
                _log.LogWarning($"NO fileInfo found for {e.FullPath} {e.ChangeType} {e.Name}");
                return;
            }

            //if the file has not changed then ignore this fse (this is required to stop the auto refresh)
            if (info.SizeOnDisk == metadata.SizeInBytesOnDiskOnDownload)
                if (info.DateUpdatedOnDiskUtc == metadata.DateWrittenToDiskOnDownload)
                {
                    // Both values must match to skip: a file still 2048 bytes but with a newer
                    // write time than recorded at download is still recorded as a change.
                    _log.LogWarning("FSE detected. BUT same bytes/write as download {0} change {1} bytes {2} date {3}", e.FullPath, e.ChangeType, metadata.SizeInBytesOnDiskOnDownload, metadata.DateWrittenToDiskOnDownload);
                    return;
                }

            _log.LogInformation("FSE detected and metadata found. Adding for {0} change {1}", e.FullPath, e.ChangeType);

            // FileSize comes from the current file on disk, not from the metadata recorded at
            // download.
            _fileSystemEventStore.Add(new FileSystemEvent
            {
                FilePath = e.FullPath,
                FileSize = info.SizeOnDisk,
                ChangeType = GetEventType(e.ChangeType)
            });
            _log.Trace("OUT!");
        }
        catch (Exception exception)
        {
            _log.LogException(exception,false);
        }
    }

    /// <summary>
    /// Maps the four single change types one to one; any other value throws ArgumentException,
    /// which the handler's catch logs, so no event is added.
    /// </summary>
    private FileSystemEventType GetEventType(WatcherChangeTypes changeType)
    {
        return changeType switch
        {
            WatcherChangeTypes.Created      => FileSystemEventType.Created,
            WatcherChangeTypes.Changed      => FileSystemEventType.Changed,
            WatcherChangeTypes.Deleted      => FileSystemEventType.Deleted,
            WatcherChangeTypes.Renamed      => FileSystemEventType.Renamed,
            _                               => throw new ArgumentException("Cannot recognise FileSystemEventType " + changeType.ToString())
        };
    }
}
