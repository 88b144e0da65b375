/*
 * A folder handle from the wrapper that can delete one named file or all of its files.
 */
namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public interface IFilesystemFolder
    {
        string DirectoryPath { get; }
        void DeleteFiles();
        void DeleteFile(string filePath);
    }
}
