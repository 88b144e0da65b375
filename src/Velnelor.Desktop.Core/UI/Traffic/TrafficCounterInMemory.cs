/*
 * Tracks in memory which files are downloading and uploading, keyed by each file's absolute URI.
 * Each direction has its own dictionary and its own lock, so upload and download bookkeeping never
 * wait on each other. Callers add a record when a transfer starts, which replaces any earlier
 * record for the same URI, and remove it when done. Readers take snapshots through the two list
 * properties or test upload membership with IsUriInTraffic.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;


using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.UI.Traffic
{
    public class TrafficCounterInMemory : ITrafficCounter
    {
        /// <summary>
        /// Guards only the download map; the upload map has its own lock below.
        /// </summary>
        readonly object _lockDownloadingUris = new();
        readonly object _lockUploadingUris = new();
        readonly Dictionary<string, DesktopDocumentForTraffic> _downloadingDocuments = new();
        readonly Dictionary<string, DesktopDocumentForTraffic> _uploadingDocuments = new();

        /// <summary>
        /// Returns a copy of the values taken under the lock, so reading it later does not
        /// race with adds and removes.
        /// </summary>
        public IEnumerable<DesktopDocumentForTraffic> DownloadingDocuments
        {
            get
            {
                lock (_lockDownloadingUris)
                {
                    // The list is new but holds the same record objects, so progress later updated
                    // on a record shows through a snapshot taken earlier.
                    return new List<DesktopDocumentForTraffic>(_downloadingDocuments.Values);
                }
            }
        }
        public IEnumerable<DesktopDocumentForTraffic> UploadingDocuments
        {
            get
            {
                lock (_lockUploadingUris)
                {
                    return new List<DesktopDocumentForTraffic>(_uploadingDocuments.Values);
                }
            }
        }

        public void AddDownloadingTrafficInfoFor(DesktopFile file, string tempFilePath)
        {
            lock (_lockDownloadingUris)
            {
                // Keying by AbsoluteUri lets two Uri instances for the same address share one
                // entry.
                var absoluteUri = file.SelfLink.AbsoluteUri;
                if (!_downloadingDocuments.ContainsKey(absoluteUri))
                {
                    _downloadingDocuments.Add(absoluteUri, null);
                }
                // Replaces the entry with a fresh record every time, so a download added again
                // starts back at 0 percent.
                _downloadingDocuments[absoluteUri] = new DesktopDocumentForTraffic(file, tempFilePath, TrafficDirection.Download);
            }

        }

        public void RemoveDownloadingUri(Uri selfLink)
        {
            lock (_lockDownloadingUris)
            {
                // Removing a URI that is not present leaves the map unchanged.
                _downloadingDocuments.Remove(selfLink.AbsoluteUri);
            }
        }

        public void AddUploadingTrafficInfoFor(DesktopFile file, string tempFilePath)
        {
            lock (_lockUploadingUris)
            {
                var absoluteUri = file.SelfLink.AbsoluteUri;
                if (!_uploadingDocuments.ContainsKey(absoluteUri))
                {
                    _uploadingDocuments.Add(absoluteUri, null);
                }
                // Same replace-on-add rule as downloads, with the direction fixed to upload.
                _uploadingDocuments[absoluteUri] = new DesktopDocumentForTraffic(file, tempFilePath, TrafficDirection.Upload);
            }
        }

        public void RemoveUploadingUri(Uri selfLink)
        {
            lock (_lockUploadingUris)
            {
                _uploadingDocuments.Remove(selfLink.AbsoluteUri);
            }
        }

        /// <summary>
        /// Checks only the upload map, so a URI that is only downloading returns false.
        /// </summary>
        public bool IsUriInTraffic(Uri url)
        {
            lock (_lockUploadingUris)
            {
                return _uploadingDocuments.ContainsKey(url.AbsoluteUri);
            }
        }

        /// <summary>
        /// For callers holding raw values instead of a DesktopFile; any existing entry for the link
        /// is replaced.
        /// </summary>
        public void AddUploadingTrafficInfoFor(Uri selfLink, string fileName, string filePath, long sizeOnVelnelor, long sizeOnDisk)
        {
            lock (_lockUploadingUris)
            {
                var absoluteUri = selfLink.AbsoluteUri;
                if (!_uploadingDocuments.ContainsKey(absoluteUri))
                {
                    _uploadingDocuments.Add(absoluteUri, null);
                }
                _uploadingDocuments[absoluteUri] = new DesktopDocumentForTraffic(selfLink, fileName, filePath, TrafficDirection.Upload, sizeOnVelnelor, sizeOnDisk);
            }
        }

        public void AddDownloadingTrafficInfoFor(DesktopFile desktopFileDownloading)
        {
            // Uses the file's own path as the temp path.
            AddDownloadingTrafficInfoFor(desktopFileDownloading, desktopFileDownloading.FilePath);
        }
    }
}
