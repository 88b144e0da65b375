/*
 * Two subscription targets: document has value 0 and user has value 1.
 */
namespace Velnelor.Desktop.Core.Push.Models
{
    public enum PushSubscriptionType
    {
        document,
        user
    }
}
