/*
 * Holds one entry in the download queue as a SQLite row. SelfLink is the primary key, so each
 * document can be queued only once at a time. The parameterless constructor lets sqlite-net create
 * rows. The full constructor starts every new entry in the Pending status with the request time as
 * a Unix timestamp.
 */
using System.Security.Cryptography;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class VelnelorDocumentToDownload
    {
        public VelnelorDocumentToDownload()
        {
        }

        public VelnelorDocumentToDownload(string selfLink, bool readOnly, long unixTimestamp, bool notDownloadAndOpen)
        {
            SelfLink = selfLink;
            ReadOnly = readOnly;
            DownloadRequestDateTime = unixTimestamp;
            NotDownloadAndOpen = notDownloadAndOpen;
            // Status is set here and not taken from a parameter, so every entry built this way
            // starts as Pending.
            DownloadStatus = VelnelorDocumentToDownloadStatus.Pending;
        }

        [PrimaryKey, MaxLength(255)]
        public string SelfLink { get; set; }

        /// <summary>
        /// Set through the constructor; the setter is public so that the store keeps it as a
        /// column.
        /// </summary>
        public bool ReadOnly { get; set; }

        public VelnelorDocumentToDownloadStatus DownloadStatus { get; set; }

        public long DownloadRequestDateTime { get; set; }
        
        /// <summary>
        /// This is a separate flag saying whether the document should be downloaded without being
        /// opened.
        /// </summary>
        public bool NotDownloadAndOpen { get; set; }
    }
}
