/*
 * Declares one parameterless, void call for clearing data, with no scope argument.
 */
namespace Velnelor.Desktop.Core.Housekeeping
{
    public interface IUserDataCleaner
    {
        void CleanAllData();
    }
}
