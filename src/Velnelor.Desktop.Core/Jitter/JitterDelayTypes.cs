/*
 * Three delay kinds, with implicit values 0 to 2 in declaration order.
 */
namespace Velnelor.Desktop.Core.Jitter
{
    public enum JitterDelayTypes
    {
        ApiSaturation,
        MetadataChanged,
        Reconnect
    }
}
