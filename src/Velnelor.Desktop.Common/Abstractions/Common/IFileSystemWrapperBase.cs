/*
 * Declares the file and folder operations the desktop code performs through an injectable wrapper
 * instead of calling System.IO directly. It covers directory listing and creation, text and byte
 * reads and writes, moves, copies, deletes and the read-only flag. Lookups return IFilesystemFile,
 * IFilesystemFolder and FileInfoAbstraction rather than FileInfo or DirectoryInfo, so callers
 * depend only on these abstractions.
 */
using System.Collections.Generic;
using System.IO;

namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public interface IFileSystemWrapperBase
    {
        IEnumerable<string> EnumerateDirectories(string fileStoreFolderPath);
        void DeleteDirectory(string directoryPath);
        void CreateDirectory(string directoryPath);
        bool DirectoryExists(string directoryPath);
        void WriteAllText(string path, string content);
        string ReadAllText(string path);
        void DeleteFile(string filePath);
        bool FileExists(string storePath);
        string GetParentDirectoryName(string storePath);
        IEnumerable<IFilesystemFile> EnumerateFiles(string directoryPath);
        IFilesystemFolder GetDirectory(string path);
        void CreateFolderIfNotExists(string folderPath);
        void MoveFile(string filePathSource, string filePathDestination);
        void UpdateReadOnlyFlag(string filePath, bool readOnly);
        FileInfoAbstraction GetFileInfo(string finalFilePath);
        void CopyFile(string filePath, string newFilePath);
        byte[] ReadAllBytes(string path);
        void WriteAllBytes(string storePath, byte[] encrypt);
        /// <summary>
        /// The returned Stream is IDisposable, and the caller owns it and must dispose it.
        /// </summary>
        Stream CreateFileStream(string outputFilePath);
        bool IsFileReadonly(string filePath);
    }
}
