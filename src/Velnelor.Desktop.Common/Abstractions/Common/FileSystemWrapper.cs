/*
 * Forwards an interface to System.IO so the rest of the program can replace the file system, with
 * most members passing straight through to one call. The delete helpers clear the read-only
 * attribute before deleting. The existence checks turn deletes and folder creation into no-ops
 * when there is nothing to act on. File enumeration runs at once and records each file's read-only
 * flag. GetNewAvatarPath makes sure the avatar folder exists before it returns a new path inside
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    /// <summary>
    /// The file system seam over System.IO.
    /// </summary>
    public class FileSystemWrapper : IFileSystemWrapper
    {
        public IEnumerable<string> EnumerateDirectories(string fileStoreFolderPath) => Directory.EnumerateDirectories(fileStoreFolderPath);

        public void DeleteDirectory(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                // The recursive flag removes everything inside the folder as well; without it,
                // deleting a folder that is not empty throws an IOException.
                Directory.Delete(directoryPath, true);
            }
        }

        public void CreateDirectory(string directoryPath) => Directory.CreateDirectory(directoryPath);

        public bool DirectoryExists(string directoryPath) => Directory.Exists(directoryPath);

        public void WriteAllText(string path, string content) => File.WriteAllText(path, content);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                // File.Delete throws UnauthorizedAccessException on a read-only file, so the
                // attributes are reset to Normal first.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
        }

        public bool FileExists(string storePath) => File.Exists(storePath);

        public string GetParentDirectoryName(string storePath) => Path.GetDirectoryName(storePath);

        public IEnumerable<IFilesystemFile> EnumerateFiles(string directoryPath)
        {
            // ToList runs the enumeration now, so each file's read-only flag is read at call time
            // and any error is raised here rather than in the caller's loop. A missing directory
            // throws DirectoryNotFoundException.
            return Directory.EnumerateFiles(directoryPath).Select(f => new FileSystemFile(f, IsFileReadonly(f))).ToList();
        }

        public IFilesystemFolder GetDirectory(string path) => new FileSystemFolder(path);

        public void CreateFolderIfNotExists(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// The true argument overwrites an existing destination file instead of throwing.
        /// </summary>
        public void MoveFile(string filePathSource, string filePathDestination) => File.Move(filePathSource, filePathDestination, true);

        public void UpdateReadOnlyFlag(string filePath, bool readOnly)
        {
            var info = new FileInfo(filePath);
            // Setting IsReadOnly on a missing file would throw, so a missing file is skipped
            // without an error.
            if (info.Exists)
            {
                info.IsReadOnly = readOnly;
            }
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public FileInfoAbstraction GetFileInfo(string finalFilePath)
        {
            var info = new FileInfo(finalFilePath);
            return info.Exists ? new FileInfoAbstraction(info) : null;
        }

        /// <summary>
        /// The true argument overwrites newFilePath if it already exists.
        /// </summary>
        public void CopyFile(string filePath, string newFilePath) => File.Copy(filePath, newFilePath, true);

        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public void WriteAllBytes(string storePath, byte[] encrypt) => File.WriteAllBytes(storePath, encrypt);

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one; the caller owns the
        /// stream and must dispose it.
        /// </summary>
        public Stream CreateFileStream(string outputFilePath) => new FileStream(outputFilePath, FileMode.Create, FileAccess.Write);

        /// <summary>
        /// FileInfo.IsReadOnly also reports true for a file that does not exist.
        /// </summary>
        public bool IsFileReadonly(string filePath) => new FileInfo(filePath).IsReadOnly;

        /// <summary>
        /// A new, unused file path in the avatar store.
        /// </summary>
        public string GetNewAvatarPath(IConfiguration configuration)
        {
            CreateFolderIfNotExists(configuration.AvatarStorePath);
            // The "N" format gives 32 hex digits with no hyphens and the path has no extension;
            // the GUID is what keeps it unused.
            return Path.Combine(configuration.AvatarStorePath, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Stores only the path; it checks nothing when it is created.
        /// </summary>
        private sealed class FileSystemFolder : IFilesystemFolder
        {
            public FileSystemFolder(string directoryPath)
            {
                DirectoryPath = directoryPath;
            }

            public string DirectoryPath { get; }

            public void DeleteFiles()
            {
                // Deletes only the files at the top level and leaves subfolders alone; unlike the
                // outer DeleteFile, it does not check whether each file exists.
                foreach (var file in Directory.EnumerateFiles(DirectoryPath))
                {
                    DeleteFile(file);
                }
            }

            public void DeleteFile(string filePath)
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
        }
    }
}
