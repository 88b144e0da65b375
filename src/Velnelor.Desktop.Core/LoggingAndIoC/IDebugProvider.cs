/*
 * Exposes one read-only flag that tells callers whether debug mode is on.
 */
namespace Velnelor.Desktop.Core.LoggingAndIoC
{
    public interface IDebugProvider
    {
        bool IsDebugEnabled { get; }
    }
}
