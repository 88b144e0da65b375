/*
 * Unavailable is 0, PartiallyAvailable 1 and Available 2, so the default value is Unavailable.
 */
namespace Velnelor.Desktop.Core.Network
{
    public enum NetworkStatus
    {
        Unavailable,
        PartiallyAvailable,
        Available
    }
}
