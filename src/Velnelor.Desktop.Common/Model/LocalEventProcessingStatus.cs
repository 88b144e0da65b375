/*
 * Tracks how far a local event has got through processing, plus a Default state.
 */
namespace Velnelor.Desktop.Common.Model
{
    public enum LocalEventProcessingStatus
    {
        Pending,
        Processing,
        Complete,
        Default
    }
}
