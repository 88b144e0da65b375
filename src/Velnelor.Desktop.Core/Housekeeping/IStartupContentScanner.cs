/*
 * Declares one parameterless scan call that reports its outcome as an int.
 */
namespace Velnelor.Desktop.Core.Housekeeping
{
    public interface IStartupContentScanner
    {
        int ScanForModifiedFiles();
    }
}
