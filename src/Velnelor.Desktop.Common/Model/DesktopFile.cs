using System;
using System.IO;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A document version written to the local disk, with what was known of it at download.
    /// </summary>
    public class DesktopFile
    {
        public Uri SelfLink { get; set; }
        public Uri DocumentWebLink { get; set; }
        public int Version { get; set; }
        public long SizeInBytesInVelnelor { get; set; }
        public long SizeInBytesOnDiskOnDownload { get; set; }
        public string Title { get; set; }
        public string FilePath { get; set; }
        public string ContentFileName { get; set; }
        public string FileName { get; set; }
        public string ContentHash { get; set; }
        public DateTime? DateWrittenToDiskOnDownload { get; set; }
        public bool LastModeOfOpenWasReadOnly { get; set; }

        /// <summary>
        /// Moves the file to a new path; the file name follows the path.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }
    }
}
