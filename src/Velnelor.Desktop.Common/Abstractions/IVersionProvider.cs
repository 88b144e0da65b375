/*
 * Supplies the application's file version and the operating system version as strings.
 */
namespace Velnelor.Desktop.Common.Abstractions
{
    public interface IVersionProvider
    {
        string ApplicationFileVersion { get; }
        string OperatingSystemVersion { get; }
    }
}
