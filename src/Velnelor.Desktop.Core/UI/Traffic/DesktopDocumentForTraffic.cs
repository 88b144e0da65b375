/*
 * Holds the traffic record for one file moving to or from the server: its link, name, path,
 * direction, expected total size and download progress. The constructors fix the identity fields
 * and the expected size. UpdateSizeDuringDownload is then called with the file's current on-disk
 * size, which recomputes DownloadCompletePercentage and stamps when it changed. The internal copy
 * constructor carries over progress as well as identity.
 */
using System;
using System.Globalization;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.UI.Traffic
{
    public class DesktopDocumentForTraffic
    {
        /// <summary>
        /// Expected total size and the divisor for the percentage; zero or less turns progress
        /// reporting off.
        /// </summary>
        readonly long _sizeInBytesInVelnelor;
        /// <summary>
        /// Written only by UpdateSizeDuringDownload; the public property of similar name is set
        /// only by the constructors.
        /// </summary>
        long _sizeInBytesOnDiskDuringDownload;

        /// <summary>
        /// Uses the file's own path as the transfer path.
        /// </summary>
        public DesktopDocumentForTraffic(DesktopFile desktopFile, TrafficDirection direction)
            : this(desktopFile, desktopFile.FilePath, direction)
        {
        }

        public DesktopDocumentForTraffic(DesktopFile desktopFile, string tempFilePath, TrafficDirection direction)
            :this(desktopFile.SelfLink, desktopFile.ContentFileName, tempFilePath, direction, desktopFile.SizeInBytesInVelnelor, desktopFile.SizeInBytesOnDiskOnDownload)
        {          
        }

        public DesktopDocumentForTraffic(Uri selfLink, string fileName, string filePath, TrafficDirection direction, long sizeInBytesInVelnelor, long sizeOnDisk)
        {
            SelfLink = selfLink;
            FileName = fileName;
            FilePath = filePath;
            Direction = direction;
            _sizeInBytesInVelnelor = sizeInBytesInVelnelor;
            SizeInBytesOnDiskDuringDownload = sizeOnDisk;
        }

        /// <summary>
        /// Copies progress state too, including percentage, estimate and timestamp, so the copy
        /// reports the same state as the source.
        /// </summary>
        internal DesktopDocumentForTraffic(DesktopDocumentForTraffic desktopDocument)
        {
            FileName = desktopDocument.FileName;
            FilePath = desktopDocument.FilePath;
            SelfLink = desktopDocument.SelfLink;
            SizeInBytesOnDiskDuringDownload = desktopDocument.SizeInBytesOnDiskDuringDownload;
            _sizeInBytesInVelnelor = desktopDocument._sizeInBytesInVelnelor;
            DownloadCompletePercentage = desktopDocument.DownloadCompletePercentage;
            SecondsToDownload = desktopDocument.SecondsToDownload;
            Direction = desktopDocument.Direction;
            DownloadCompletePercentageDateTime = desktopDocument.DownloadCompletePercentageDateTime;

        }

        public long SizeInBytesOnDiskDuringDownload
        {
            get; private set;
        }
        public string FileName { get; private set; }
        public Uri SelfLink { get; private set; }
        public string FilePath { get; private set; }

        public TrafficDirection Direction { get; set; }

        public int DownloadCompletePercentage { get; set; }

        public int SecondsToDownload { get; set; }

        public DateTime DownloadCompletePercentageDateTime { get; set; }

        /// <summary>
        /// The file's current on-disk size is compared with the expected total to give a
        /// whole-number percentage from 0 to 100.
        /// </summary>
        public void UpdateSizeDuringDownload(FileInfoAbstraction fileInfo)
        {
            _sizeInBytesOnDiskDuringDownload = fileInfo.SizeOnDisk;

            if (_sizeInBytesInVelnelor > 0)
            {
                if (_sizeInBytesOnDiskDuringDownload == 0)
                {
                    DownloadCompletePercentage = 0;

                }
                else
                {
                    // Dividing by a float keeps the fraction: 512 bytes of 2048 gives 0.25, stored
                    // as 25, where long division would give 0.
                    var percent = _sizeInBytesOnDiskDuringDownload / float.Parse(_sizeInBytesInVelnelor.ToString(CultureInfo.InvariantCulture));
                    // A file larger than expected is capped at 100; otherwise the fraction is
                    // truncated, so 0.999 shows 99.
                    DownloadCompletePercentage = percent > 1 ? 100 : (int)(percent * 100);
                }
                
                // UTC timestamp, set only when a total is known, including when the size read back
                // is still zero.
                DownloadCompletePercentageDateTime = DateTime.UtcNow;
            }
            else
            {
                // With no known total, no percentage can be computed and the timestamp keeps its
                // previous value.
                DownloadCompletePercentage = 0;
            }
        }

    }
}
