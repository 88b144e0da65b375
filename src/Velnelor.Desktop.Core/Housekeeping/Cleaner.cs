using System;
using System.Collections.Generic;
using System.Linq;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Migrations;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Housekeeping
{
    public class Cleaner : ICleanUpOnStart
    {
        /// <summary>
        /// Public and a double because it is passed straight to DateTime.AddDays.
        /// </summary>
        public const double DaysLocalEventsKeptFor = 28;
        /// <summary>
        /// A document opened within this many days keeps its cached file on disk.
        /// </summary>
        private const int DaysToLeaveDocumentsSinceOpening = 28;

        private readonly IMetaDataStore _metaDataStore;

        private readonly IContentManager _contents;
        private readonly ILocalEventStore _localEventStore;
        private readonly IRecentFileStore _recentFileStore;
        private readonly IOfflineFileStore _offlineFileStore;
        private readonly IDataMigration _dataMigration;
        private readonly IDownloadQueueStore _downloadQueue;
        private readonly IStartupContentScanner _startupContentScanner;
        private readonly ILogger _log;

        public Cleaner(IVelnelorDesktopLogger logger,
             IMetaDataStore metaDataStore,
             IDownloadQueueStore downloadQueue,
             IContentManager contents,
             ILocalEventStore localEventStore,
             IRecentFileStore recentFileStore,
             IOfflineFileStore offlineFileStore,
             IDataMigration dataMigration,
             IStartupContentScanner startupContentScanner)
        {
            _metaDataStore = metaDataStore;
            _contents = contents;
            _localEventStore = localEventStore;
            _recentFileStore = recentFileStore;
            _offlineFileStore = offlineFileStore;
            _dataMigration = dataMigration;
            _downloadQueue = downloadQueue;
            _startupContentScanner = startupContentScanner;
            _log = logger.GetLog<Cleaner>();
        }

        /// <summary>
        /// This method should always be called at the start of the app.
        /// </summary>
        public void DeleteDataFromLastRun()
        {
            // Events left mid-processing by the last run go back to pending first, so the clean-up
            // below counts them as local changes and keeps their files.
            _localEventStore.RestoreProcessingEventsToPending();
            CleanUpWhilstAppIsRunning();
            _log.LogDebug("Deleted metadata.");
            // Downloads that were in progress when the app closed cannot resume, so those queue
            // entries are dropped.
            _downloadQueue.ClearIfDownloading();
            _log.LogDebug("Deleted queue was downloading.");
            _downloadQueue.ClearIfOlderThanOneDay();
            _log.LogDebug("Deleted queue.");
        }

        /// <summary>
        /// Performs startup cleanup including content scanning for files modified while app was closed
        /// </summary>
        public void PerformStartupCleanup()
        {
            // Migrations run before any clean-up, so the stores read below are already in the
            // current layout.
            _dataMigration.UpdateSqlLiteOneTime();
            _dataMigration.MigrateAvatarStore();
            _dataMigration.MigrateOfflineFiles();
            // The scan runs after clean-up, so it only hashes files that survived it.
            DeleteDataFromLastRun();

            // Scan all shared files for modifications made while app was closed
            try
            {
                int modifiedCount = _startupContentScanner.ScanForModifiedFiles();
                if (modifiedCount > 0)
                {
                    _log.LogInformation("Startup scan found {0} files modified while app was closed", modifiedCount);
                }
            }
            catch (Exception ex)
            {
                _log.LogError("Error during startup content scan", ex);
            }
        }

        /// <summary>
        /// Deletes files that still exist on disk but don't fall under recent items, locally changed, or offline files
        /// </summary>
        public void CleanUpWhilstAppIsRunning()
        {
            var docsWithLocalChanges = new List<string>();
            docsWithLocalChanges.AddRange(GetLocallyChangedFiles());
            docsWithLocalChanges.AddRange(GetAllOfflineFiles());
            docsWithLocalChanges.AddRange(GetLatestRecentFiles());

            // Everything not in this keep list is deleted from disk; the list holds unsent
            // changes, offline files and files opened in the last 28 days.
            var filesThatWerentDeleted = _contents.DeleteAllExcept(docsWithLocalChanges);
            // Metadata survives for files that could not be deleted and for every recent document,
            // however old, so the recent list keeps resolving.
            _metaDataStore.FlushExcept(filesThatWerentDeleted, GetAllRecentFiles());

            // Local events are kept for 28 days; an event changed on 1 March is flushed on a run
            // after 29 March.
            _localEventStore.FlushOlderThan(DateTime.UtcNow.AddDays(-DaysLocalEventsKeptFor));

            if (filesThatWerentDeleted.Count == 0)
            {
                _log.LogInformation("All content was deleted.");
                return;
            }

            var notDeletedFiles = filesThatWerentDeleted.Select(f => $">> {f}").ToArray();

            _log.LogWarning("The following files weren't deleted: {0}", string.Join(Environment.NewLine, notDeletedFiles));
        }

        /// <summary>
        /// Get all offline files excluded from deleted during clean up
        /// </summary>
        private IEnumerable<string> GetAllOfflineFiles()
        {
            // Offline files are stored by document link and are mapped to local paths here; the
            // count logged is links, not paths.
            var all = _offlineFileStore.GetOfflineFiles().Select(d => d.DocumentSelfLink).ToList();
            _log.LogInformation("Excluded all offline files from clean-up :{0}", all.Count);
            return _metaDataStore.GetFilePathsForUris(all);
        }

        /// <summary>
        /// Gets the latest recent documents from meta, i.e. if the user's opened it recently, then.
        /// </summary>
        /// <returns>Files names</returns>
        private IEnumerable<string> GetLatestRecentFiles()
        {
            var recents = GetLatestRecentFileData().Select(r => r.SelfLink).ToList();
            _log.LogInformation("Excluded from clean due to recent open:{0}", recents.Count);
            return _metaDataStore.GetFilePathsForUris(recents);
        }

        /// <summary>
        /// Gets all of the locally changed files.
        /// These should remain, since they have not yet been uploaded
        /// </summary>
        private IEnumerable<string> GetLocallyChangedFiles()
        {
            // Only the latest pending event per document is used; its file path is kept as is,
            // with no metadata lookup.
            var locallyChanges = _localEventStore.GetLatestPendingLocalEventsForAllDocuments().Select(e => e.FilePath).ToList();
            _log.LogInformation("Excluded from clean-up due to local changes:{0}", locallyChanges.Count);
            return locallyChanges;
        }

        private IEnumerable<RecentDocument> GetLatestRecentFileData()
        {
            return _recentFileStore.GetLatestRecentFiles(DaysToLeaveDocumentsSinceOpening);
        }

        /// <summary>
        /// Gets all the recently opened documents from the meta data store  that possibly shouldn't be deleted. 
        /// </summary>
        private IEnumerable<string> GetAllRecentFiles()
        { 
            // These are links, not file paths, unlike the other lists; FlushExcept takes them
            // separately.
            return _recentFileStore.GetRecentFiles().Select(x => x.SelfLink.ToString()).ToList();
        }
    }
}
