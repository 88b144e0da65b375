/*
 * Lists the operating system platforms used as keys in configuration lookups.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public enum PlatformTypes
    {
        Windows,
        Linux,
        Mac
    }
}
