/*
 * Contract to open a file by its path and report success as a boolean.
 */
namespace Velnelor.Desktop.Core.Abstractions
{
    public interface IOpenFile
    {
        bool OpenFile(string path);
    }
}
