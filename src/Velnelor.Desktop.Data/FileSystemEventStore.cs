/*
 * Stores file-system change events in a SQLite queue under the metadata folder and hands them back
 * one at a time as model objects. Add maps each event to its stored form but skips one whose file
 * path and change type, compared as a string, already match a stored row. PopEvent maps the result
 * of the base Dequeue back to the model type.
 */
using System.IO;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.SQLite;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data
{
    public class FileSystemEventStore : SqlLiteQueueBase<FileSystemEventInStore>, IFileSystemEventStore
    {
        private readonly ILogger _logger;

        public FileSystemEventStore(
            IVelnelorDesktopLogger logger,
            IConfiguration configuration,
            IFileSystemWrapper fileSystemWrapper)
            : base(Path.Combine(configuration.FileMetadataFolderPath, "filesystemevents.dat"))
        {
            _logger = logger.GetLog<FileSystemEventStore>();
            // The folder is created before the schema is initialised for filesystemevents.dat
            // inside it.
            fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);

            InitialiseSqlSchema();
        }

        public FileSystemEvent PopEvent()
        {
            var fileEvent = base.Dequeue();

            // When the store yields no row, null is passed through instead of being mapped.
            return fileEvent == null ? null : fileEvent.Map();
        }

        public void Add(FileSystemEvent fileSystemEvent)
        {
            _logger.LogDebug("Adding FileSystemEvent " + fileSystemEvent.FilePath + " Change:" + fileSystemEvent.ChangeType.ToString(), null);

            // The stored ChangeType is a string, so the model enum is compared through ToString; a
            // Changed and a Deleted event for the same path are both kept.
            if(Any(f => f.FilePath == fileSystemEvent.FilePath && f.ChangeType == fileSystemEvent.ChangeType.ToString()))
            {
                return;
            }

            Insert(fileSystemEvent.Map());
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base DeleteAll, removing every
        /// stored event.
        /// </summary>
        void IFileSystemEventStore.DeleteAll()
        {
            base.DeleteAll();
        }
    }
}
