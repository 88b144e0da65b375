/*
 * Lists the host applications used to key registry, configuration and environment lookups.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public enum ApplicationTypes
    {
        Desktop,
        Notes,
        Office,
        Outlook
    }
}
