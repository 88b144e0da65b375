/*
 * Contract for a single check: whether another process is running in a given session.
 */
namespace Velnelor.Desktop.Core.Abstractions.Common
{
    public interface IProcessWrapper
    {
        bool AnotherProcessExistsIn(int sessionId);
    }
}
