using System;
using System.IO;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    /// <summary>
    /// Wraps <see cref="FileInfo"/> for ease of testing
    /// </summary>
    public class FileInfoAbstraction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FileInfoAbstraction()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FileInfoAbstraction(FileInfo fileInfo)
        {
            // Length throws when the file does not exist, so callers must pass a FileInfo for an
            // existing file.
            SizeOnDisk = fileInfo.Length;
            // LastWriteTimeUtc is used so the stored time does not depend on the local time zone.
            DateUpdatedOnDiskUtc = fileInfo.LastWriteTimeUtc;
            Attributes = fileInfo.Attributes;
        }

        /// <summary>
        /// Size of the file on disk
        /// </summary>
        public long SizeOnDisk { get; set; }

        /// <summary>
        /// UTC date when last updated
        /// </summary>
        public DateTime DateUpdatedOnDiskUtc { get; set; }

        /// <summary>
        /// File attributes
        /// </summary>
        public FileAttributes Attributes { get; set; }
    }
}
