using System.IO;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    /// <summary>
    /// Default Implementation of <see cref="IFilesystemFile"/>
    /// </summary>
    public class FileSystemFile : IFilesystemFile
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FileSystemFile(string fullFilePath, bool readOnly)
        {
            // Name is taken from the last path segment; a path ending in a separator gives an
            // empty Name.
            Name = Path.GetFileName(fullFilePath);
            FilePath = fullFilePath;
            ReadOnly = readOnly;
        }

        /// <summary>
        /// Is the file read only
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// File/Folder name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Full Physical File Path
        /// </summary>
        public string? FilePath { get; private set; }
    }
}
