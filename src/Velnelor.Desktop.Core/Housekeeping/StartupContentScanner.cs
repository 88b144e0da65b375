/*
 * Finds documents that changed on disk while the app was not running and queues an upload event
 * for each one. ScanForModifiedFiles first collects the file paths of every recent and offline
 * document through their metadata records, then checks each path in turn and returns how many new
 * events it saved. A file counts as modified only when it exists, has metadata, was not last
 * opened read-only, has a stored content hash, has no unprocessed changes already, and its current
 * hash differs from the stored one. Failures are logged rather than thrown, so a scan can end
 * early and return a partial count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Core.Housekeeping
{
    /// <summary>
    /// Scans shared files at startup to detect modifications made while the app was closed.
    /// Implements incremental content scanning by comparing file content hashes.
    /// </summary>
    public class StartupContentScanner : IStartupContentScanner
    {
        private readonly IMetaDataStoreReader _metaDataStore;
        private readonly ILocalEventStore _localEventStore;
        private readonly IRecentFileStore _recentFileStore;
        private readonly IOfflineFileStore _offlineFileStore;
        /// <summary>
        /// Supplies the current content hash, which is compared against the hash stored in the
        /// file's metadata record.
        /// </summary>
        private readonly IContentHashGenerator _contentHashGenerator;
        private readonly IConfiguration _configuration;
        private readonly ILogger _log;

        public StartupContentScanner(
            IMetaDataStoreReader metaDataStore,
            ILocalEventStore localEventStore,
            IRecentFileStore recentFileStore,
            IOfflineFileStore offlineFileStore,
            IContentHashGenerator contentHashGenerator,
            IConfiguration configuration,
            IVelnelorDesktopLogger logger)
        {
            _metaDataStore = metaDataStore;
            _localEventStore = localEventStore;
            _recentFileStore = recentFileStore;
            _offlineFileStore = offlineFileStore;
            _contentHashGenerator = contentHashGenerator;
            _configuration = configuration;
            _log = logger.GetLog<StartupContentScanner>();
        }

        /// <summary>
        /// Scans all known shared files for modifications made while the app was closed.
        /// </summary>
        /// <returns>Number of files detected as modified</returns>
        public int ScanForModifiedFiles()
        {
            _log.LogInformation("Starting content scan for files modified while app was closed");

            // Stays at the count reached so far if the outer catch fires, so the caller gets a
            // partial count instead of an exception.
            var modifiedCount = 0;

            try
            {
                // Get all files to check
                var filesToScan = GetFilesToScan();
                _log.LogInformation("Scanning {0} files for modifications", filesToScan.Count);

                // Scan each file
                foreach (var filePath in filesToScan)
                {
                    // Guards each file separately so one unreadable or failing file is logged and
                    // treated as not modified, and the loop carries on.
                    try
                    {
                        if (ScanAndQueueIfModified(filePath))
                        {
                            modifiedCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogWarning("Error scanning file {0}: {1}", filePath, ex.Message);
                    }
                }

                _log.LogInformation("Content scan complete. Found {0} modified files", modifiedCount);
            }
            catch (Exception ex)
            {
                _log.LogError("Error during startup content scan", ex);
            }

            return modifiedCount;
        }

        /// <summary>
        /// Gets all files that should be scanned for modifications.
        /// </summary>
        private List<string> GetFilesToScan()
        {
            // Case-insensitive set: a document that is both recent and offline, or two paths
            // differing only in case such as "C:\Docs\A.docx" and "c:\docs\a.docx", is scanned
            // once. Paths are Windows-style, so case does not distinguish files.
            var filesToScan = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Add recent files
            var recentFiles = _recentFileStore.GetRecentFiles();
            foreach (var recentDoc in recentFiles)
            {
                // Only the latest desktop file for each self link is scanned; documents with no
                // record or an empty path are left out.
                var desktopFile = _metaDataStore.GetLatestDesktopFileFor(recentDoc.SelfLink);
                if (desktopFile != null && !string.IsNullOrEmpty(desktopFile.FilePath))
                {
                    filesToScan.Add(desktopFile.FilePath);
                }
            }

            // Add offline files
            var offlineFiles = _offlineFileStore.GetOfflineFiles();
            foreach (var offlineDoc in offlineFiles)
            {
                var desktopFile = _metaDataStore.GetLatestDesktopFileFor(offlineDoc.DocumentSelfLink);
                if (desktopFile != null && !string.IsNullOrEmpty(desktopFile.FilePath))
                {
                    filesToScan.Add(desktopFile.FilePath);
                }
            }

            // Order of the returned list follows the set, not the order of the recent or offline
            // stores.
            return filesToScan.ToList();
        }

        /// <summary>
        /// Scans a single file and creates a local event if modified.
        /// </summary>
        /// <returns>True if file was modified</returns>
        private bool ScanAndQueueIfModified(string filePath)
        {
            // Check if file exists
            if (!File.Exists(filePath))
            {
                _log.LogDebug("File does not exist, skipping: {0}", filePath);
                return false;
            }

            // Get metadata
            var desktopFile = _metaDataStore.GetDesktopFileFor(filePath);
            // A second lookup, by path this time, supplies the read-only flag, stored hash and
            // self link used in the checks below.
            if (desktopFile == null)
            {
                _log.LogDebug("No metadata found for file: {0}", filePath);
                return false;
            }

            // Skip read-only files
            if (desktopFile.LastModeOfOpenWasReadOnly)
            {
                _log.LogDebug("File was opened as read-only, skipping: {0}", filePath);
                return false;
            }

            // Check if we have a stored hash
            if (string.IsNullOrWhiteSpace(desktopFile.ContentHash))
            {
                _log.LogDebug("No content hash stored for file: {0}", filePath);
                return false;
            }

            // Check if there's already a pending upload for this file
            var hasUnprocessedChanges = _localEventStore.HasUnprocessedChangesForFilePath(filePath);
            // Skipping here stops a second Changed event being saved for a file whose changes are
            // already queued.
            if (hasUnprocessedChanges)
            {
                _log.LogDebug("File already has pending upload: {0}", filePath);
                return false;
            }

            // Generate current hash
            string currentHash;
            // Only IOException is handled here, for example a file locked by another program; any
            // other exception reaches the per-file catch in ScanForModifiedFiles.
            try
            {
                currentHash = _contentHashGenerator.GetContentHash(filePath);
            }
            catch (IOException ioEx)
            {
                _log.LogWarning("Could not read file for hash (may be in use): {0} - {1}", filePath, ioEx.Message);
                return false;
            }

            // Compare hashes
            if (string.Equals(desktopFile.ContentHash, currentHash, StringComparison.OrdinalIgnoreCase))
            {
                // The hash comparison ignores case, so "AB12" and "ab12" count as the same
                // content.
                _log.LogDebug("File unchanged: {0}", filePath);
                return false;
            }

            // File has been modified - create a local event
            _log.LogInformation("File modified while app was closed: {0} (old hash: {1}, new hash: {2})", 
                filePath, desktopFile.ContentHash, currentHash);

            // The event is saved as Pending with the document's self link, so it waits to be
            // processed like any other local change.
            var localEvent = new LocalEvent
            {
                ChangeType = FileSystemEventType.Changed,
                FilePath = filePath,
                SelfLink = desktopFile.SelfLink,
                ChangeDateTime = DateTime.UtcNow,
                ProcessingStatus = LocalEventProcessingStatus.Pending
            };

            _localEventStore.Save(localEvent);

            // True is what ScanForModifiedFiles adds to its count.
            return true;
        }
    }
}
