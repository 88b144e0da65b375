/*
 * Keeps a SQLite log of local file events, each with a SelfLink, file path, change type, timestamp
 * and a processing status stored as text. Events move from Pending to Processing to Complete, or
 * from Processing back to Pending. These transitions are written with raw UPDATE statements,
 * either for all rows of one SelfLink in a given status or for a single row by its store id.
 * Readers map rows back to LocalEvent, and the nested comparer collapses rows that agree on
 * SelfLink, change type, path and status. GetLatestPendingLocalEventsForAllDocuments gives the
 * pending work while skipping any document that already has an event in Processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.SQLite;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data
{
    public class LocalEventStore : SqlLiteStoreBase<LocalEventData>, ILocalEventStore
    {
        private readonly ILogger _log;

        public LocalEventStore(
            IConfiguration configuration,
            IFileSystemWrapper fileSystemWrapper,
            IVelnelorDesktopLogger logger)
            : base(Path.Combine(configuration.FileMetadataFolderPath, "localevents.dat"))
        {
            _log = logger.GetLog<LocalEventStore>();
            // The folder is created before the schema is initialised for localevents.dat inside
            // it.
            fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);

            InitialiseSqlSchema();
        }

        public void Save(LocalEvent localEvent)
        {
            _log.LogDebug("Insert {0}", localEvent.FilePath);

             // An event without a usable SelfLink is dropped silently, after the debug log has
             // already recorded its path.
             if(IsLocalEventValidForSave(localEvent))
             {
                Insert(localEvent.Map());
             }
        }

        public IEnumerable<LocalEvent> GetAllLocalEvents()
        {
            _log.LogDebug("Getting all local events");

             return Select(led => led.Map());
        }

        public bool HasUnprocessedLocalEvents()
        {
            // Both Pending and Processing rows count as unprocessed; only Complete rows do not.
            return Any(le => le.ProcessingStatus != LocalEventProcessingStatus.Complete.ToString());
        }

        public bool HasUnprocessedChangesForFilePath(string filePath)
        {
            return Any(le => le.FilePath == filePath && le.ProcessingStatus != LocalEventProcessingStatus.Complete.ToString());
        }

        public IEnumerable<LocalEvent> GetAllUploadsInProgress()
        {
            // Duplicates are removed across all events first, and the Processing and Changed
            // filter is applied to the distinct list afterwards.
            return Select(led => led.Map())
                .Distinct(new LocalEventEqualityComparer())
                .ToList()
                .Where(c => c.ProcessingStatus == LocalEventProcessingStatus.Processing && c.ChangeType == FileSystemEventType.Changed);
        }

        /// <summary>
        /// Returns Pending events with duplicates collapsed by the comparer, minus those whose
        /// SelfLink also has a Processing row. For example, two identical Pending rows for document
        /// A give one result, while Pending rows for document B are left out when B has a
        /// Processing row.
        /// </summary>
        public IEnumerable<LocalEvent> GetLatestPendingLocalEventsForAllDocuments()
        {
            var localEvents = All().ToList();

            // Status is compared against the enum's string form because that is how it is stored.
            var groupBySelfLinkPendingEvents = localEvents.Where(led => led.ProcessingStatus == LocalEventProcessingStatus.Pending.ToString())
                .Select(led => led.Map())
                .Distinct(new LocalEventEqualityComparer())
                .ToList();

            // Only the distinct SelfLinks of Processing rows are needed for the exclusion below.
            var distinctProcessingChanges = localEvents.Where(led => led.ProcessingStatus == LocalEventProcessingStatus.Processing.ToString())
                .Select(led => led.SelfLink)
                .Distinct()
                .ToList();


            // The Processing set holds stored SelfLink strings, which are written with ToString, so
            // they are compared in that form.
            var finalSet = groupBySelfLinkPendingEvents.Where(pc => distinctProcessingChanges.All(processChange => processChange != pc.SelfLink.ToString())).ToList();

            if(finalSet.Any())
            {
                _log.LogDebug("Found {0} pending local events for all documents", finalSet.Count);
            }

            return finalSet;
        }

        /// <summary>
        /// A download event can occur when first requested to sync down and also while syncing over latest version
        /// </summary>
        public LocalEvent GetDownloadEventForFilePath(string filePath)
        {
            // Completed download events are kept, so a path can have several; the latest counts.
            var dbObject =
                Where(
                    led => led.ChangeType == FileSystemEventType.Downloaded.ToString() && led.FilePath == filePath)
                    .OrderByDescending(led => led.ChangeDateTime).FirstOrDefault();

            // No downloaded event has been recorded for this path.
            if(dbObject == null)
            {
                return null;
            }

            return dbObject.Map();
        }

        public void MarkPendingEventAsProcessing(Uri selfLink)
        {
            _log.LogDebug("Marking document {0} as Processing", selfLink);

            UpdateEventsWithSelfLinkAndStatusToNewStatus(selfLink, LocalEventProcessingStatus.Pending, LocalEventProcessingStatus.Processing);
        }

        public void MarkInProcessEventAsComplete(Uri selfLink)
        {
            _log.LogDebug("Marking document {0} as Complete", selfLink);

            UpdateEventsWithSelfLinkAndStatusToNewStatus(selfLink, LocalEventProcessingStatus.Processing, LocalEventProcessingStatus.Complete);
        }

        public void MarkInProcessEventAsPending(Uri selfLink)
        {
            _log.LogDebug("Marking document {0} as Pending", selfLink);

            UpdateEventsWithSelfLinkAndStatusToNewStatus(selfLink, LocalEventProcessingStatus.Processing, LocalEventProcessingStatus.Pending);
        }

        public void MarkAnEventAsProcessing(LocalEvent eventToMark)
        {
            _log.LogDebug("Marking event {0} as Processing", eventToMark.StoreRowId);

            // Targets exactly one row through its store id, unlike the SelfLink-based updates,
            // which change every matching row.
            string update = "UPDATE LocalEventData SET ProcessingStatus = '" + LocalEventProcessingStatus.Processing + "' WHERE Id = " +
                            eventToMark.StoreRowId;

            ExecuteNonQuery(update);
        }

        public void MarkAnEventAsComplete(LocalEvent eventToMark)
        {
            _log.LogDebug("Marking event {0} as Complete", eventToMark.StoreRowId);

            string update = "UPDATE LocalEventData SET ProcessingStatus = '" + LocalEventProcessingStatus.Complete + "' WHERE Id = " +
                            eventToMark.StoreRowId;

            ExecuteNonQuery(update);
        }

        public void RestoreProcessingEventsToPending()
        {
            _log.LogDebug("Restoring processing events to pending");
            // Every Processing row, for every document, becomes Pending again, which makes those
            // documents visible to GetLatestPendingLocalEventsForAllDocuments once more.
            string update = "UPDATE LocalEventData set ProcessingStatus = '" + LocalEventProcessingStatus.Pending +
                "' WHERE ProcessingStatus = '" + LocalEventProcessingStatus.Processing + "'";

            ExecuteNonQuery(update);
        }

        public void FlushAllData()
        {
            DeleteAll();
        }

        public void FlushOlderThan(DateTime addDays)
        {
            _log.LogWarning("Deleting local events older than " + addDays);

            // The parameter is a cutoff moment rather than a day count; rows whose ChangeDateTime
            // is earlier than its Unix timestamp are deleted.
            Delete(le => le.ChangeDateTime < addDays.ToUnixTimeStampFromUtc());
        }

        public bool IsLocalEventValidForSave(LocalEvent localEvent)
        {
            // Requires a non-null SelfLink whose absolute URI is not empty.
            return localEvent.SelfLink != null && localEvent.SelfLink.AbsoluteUri.Length > 0;
        }

        /// <summary>
        /// Only rows that are currently in currentStatus change, so marking Processing as Complete
        /// leaves Pending rows for the same link untouched. The link is matched in its ToString
        /// form, with single quotes doubled for the SQL literal.
        /// </summary>
        private void UpdateEventsWithSelfLinkAndStatusToNewStatus(Uri selfLink, LocalEventProcessingStatus currentStatus,
            LocalEventProcessingStatus newStatus)
        {
            string escapedSelfLink = selfLink == null ? null : selfLink.ToString().Replace("'", "''");
            string update = "UPDATE LocalEventData SET ProcessingStatus = '" + newStatus + "' WHERE SelfLink = '" +
                            escapedSelfLink + "' AND ProcessingStatus = '" + currentStatus + "'";

            ExecuteNonQuery(update);
        }

        /// <summary>
        /// Treats two events as equal when SelfLink, change type, file path and processing status
        /// all match; store id and timestamp are ignored, so Distinct keeps only the first of such
        /// rows.
        /// </summary>
        private class LocalEventEqualityComparer : IEqualityComparer<LocalEvent>
        {
            public bool Equals(LocalEvent x, LocalEvent y)
            {
                return x.SelfLink == y.SelfLink && x.ChangeType == y.ChangeType && x.FilePath == y.FilePath && x.ProcessingStatus == y.ProcessingStatus;
            }

            public int GetHashCode(LocalEvent obj)
            {
                // The multiply-and-xor mix over the same four fields may overflow; unchecked lets
                // it wrap instead of throwing, and a null SelfLink or path contributes 0.
                unchecked
                {
                    var hashCode = (obj.SelfLink != null ? obj.SelfLink.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ obj.ChangeType.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.FilePath != null ? obj.FilePath.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ obj.ProcessingStatus.GetHashCode();
                    return hashCode;
                }
            }
        }
    }
}
