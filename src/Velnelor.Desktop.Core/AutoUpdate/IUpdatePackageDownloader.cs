/*
 * Contract that downloads an update package by file name and returns a string.
 */
namespace Velnelor.Desktop.Core.AutoUpdate
{
    public interface IUpdatePackageDownloader
    {
        string Download(string packageFileName);
    }
}
