/*
 * Exposes a file's full path and its name for the listings the file-system wrapper returns.
 */
namespace Velnelor.Desktop.Common.Abstractions.Common
{
    public interface IFilesystemFile
    {
        string FilePath { get; }
        string Name { get; }
    }
}
