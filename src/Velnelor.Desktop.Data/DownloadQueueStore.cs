/*
 * Keeps a persistent queue of documents to download in a SQLite-backed store under the file-queue
 * folder, one row per SelfLink with a request timestamp and a download status. Enqueue turns a
 * scheme URI into a VelnelorUri against the configured API host, and its string form becomes the
 * row's SelfLink key. Rows are read back by status through PickFirstPendingItemInQueue and
 * GetDownloadingItems, moved between states with UpdateStatus, and cleared by Remove,
 * ClearIfDownloading or the one-day age cutoff. The constructor must finish, including schema
 * setup, before any other member is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.SQLite;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data
{
    public class DownloadQueueStore : SqlLiteQueueBase<VelnelorDocumentToDownload>, IDownloadQueueStore
    {
        private readonly ILogger _log;
        /// <summary>
        /// Passed, together with the scheme URI, into each VelnelorUri built here, so it shapes
        /// every SelfLink stored in the queue.
        /// </summary>
        private readonly string _apiHost;

        public DownloadQueueStore(IConfiguration configuration, IVelnelorDesktopLogger logger, IFileSystemWrapper fileSystemWrapper)
            : base(Path.Combine(configuration.FileQueueFolderPath, "downloads.dat"))
        {
            _log = logger.GetLog<DownloadQueueStore>();
            // The queue folder is created before InitialiseSqlSchema runs against the
            // downloads.dat file inside it.
            fileSystemWrapper.CreateFolderIfNotExists(configuration.FileQueueFolderPath);
            InitialiseSqlSchema();
            _apiHost = configuration.APIHost;
        }

        public int CountOfPendingDownloads
        {
            // Counts rows still marked Pending; rows in any other status are not counted.
            get { return Count(d => d.DownloadStatus == VelnelorDocumentToDownloadStatus.Pending); }
        }

        public void Enqueue(string velnelorSchemeUri)
        {
            var velnelorUri = new VelnelorUri(_apiHost, velnelorSchemeUri);

            // The request time is the current UTC moment as a Unix timestamp, and
            // ClearIfOlderThanOneDay later compares against it.
            var documentToQueue = new VelnelorDocumentToDownload(velnelorUri.ToString(), velnelorUri.IsReadOnly, DateTime.UtcNow.ToUnixTimeStamp(), velnelorUri.IsNotDownloadAndOpen);

            // A SelfLink already in the queue, in any status, is not queued again, so a repeat
            // request for the same document only logs.
            if(Contains(velnelorUri.ToString()))
            {
                _log.LogInformation("File already downloading: " + velnelorUri.AbsoluteUri());
                return;
            }

            _log.LogInformation("Adding file to FileQueue: " + velnelorUri.AbsoluteUri());

            // The SelfLink predicate given to InsertIfNotExists is a second guard against a
            // duplicate row.
            InsertIfNotExists(d => d.SelfLink == documentToQueue.SelfLink, documentToQueue);
        }

        /// <summary>
        /// Same as the other overload, except that the caller supplies the request timestamp and no
        /// Contains check or duplicate log happens first.
        /// </summary>
        [Obsolete("This overload is only useful when testing. If writing production code use the one without the timestamp", false)]
        public void Enqueue(string velnelorSchemeUri, long unixTimestamp)
        {
            var velnelorUri = new VelnelorUri(_apiHost, velnelorSchemeUri);
            _log.LogInformation("Adding file to FileQueue: " + velnelorUri.AbsoluteUri());

            var documentToQueue = new VelnelorDocumentToDownload(velnelorUri.ToString(), velnelorUri.IsReadOnly, unixTimestamp, velnelorUri.IsNotDownloadAndOpen);

            InsertIfNotExists(d => d.SelfLink == documentToQueue.SelfLink, documentToQueue);
        }

        public void UpdateStatus(string selfLink, VelnelorDocumentToDownloadStatus velnelorDocumentToDownloadStatus)
        {
            _log.LogDebug("Setting status of download queue document {0} ", selfLink);

            // Updates the matching row through the entity API when one exists.
            var document = SingleOrDefault(m => m.SelfLink == selfLink.ToString(CultureInfo.InvariantCulture));
            if(document != null)
            {
                document.DownloadStatus = velnelorDocumentToDownloadStatus;
                Update(document);
            }

            // Single quotes are doubled so the SelfLink can sit inside a SQL string literal, for
            // example a link containing O'Brien becomes O''Brien.
            var escapedSelfLink = selfLink == null ? null : selfLink.Replace("'", "''");
            ExecuteNonQuery(String.Format("UPDATE VelnelorDocumentToDownload SET DownloadStatus = {0} WHERE SelfLink = '{1}'", (int)velnelorDocumentToDownloadStatus, escapedSelfLink));
        }

        public bool Contains(string selfUri)
        {
            return SingleOrDefault(m => m.SelfLink == selfUri) != null;
        }

        public IEnumerable<VelnelorDocumentToDownload> GetDownloadingItems()
        {
            // The whole table is read and filtered in memory; the final ToList builds the list
            // before RunWithinReadOnlyConnection returns.
            return RunWithinReadOnlyConnection(db => db.Table<VelnelorDocumentToDownload>().ToList().Where(hd => hd.DownloadStatus == VelnelorDocumentToDownloadStatus.Downloading).ToList());
        }

        public VelnelorDocumentToDownload PickFirstPendingItemInQueue()
        {
            // Returns the first Pending row without changing its status, so it stays Pending until
            // UpdateStatus or Remove is called for it.
            return FirstOrDefault(q => q.DownloadStatus == VelnelorDocumentToDownloadStatus.Pending);
        }

        public void Remove(string selfLink)
        {
            _log.LogDebug("Deleting document {0} from the queue ", selfLink);

            Delete(d => d.SelfLink == selfLink);
        }

        public void ClearIfDownloading()
        {
            Delete(dqi => dqi.DownloadStatus == VelnelorDocumentToDownloadStatus.Downloading);
        }

        public void ClearIfOlderThanOneDay()
        {
            // The cutoff is now minus one day in the same Unix timestamp form Enqueue stores, so a
            // row requested 25 hours ago is deleted and one requested 23 hours ago stays.
            Delete(dqi => dqi.DownloadRequestDateTime < DateTime.UtcNow.AddDays(-1).ToUnixTimeStamp());
        }
    }
}
