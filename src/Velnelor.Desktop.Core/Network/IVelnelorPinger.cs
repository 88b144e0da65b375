/*
 * Declares one parameterless accessibility check that returns true or false.
 */
namespace Velnelor.Desktop.Core.Network
{
    public interface IVelnelorPinger
    {
        bool IsVelnelorAccessible();
    }
}
