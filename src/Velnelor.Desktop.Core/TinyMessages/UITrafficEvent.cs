/*
 * TinyMessenger message carrying newly transferred traffic items plus a count still queued, which
 * ToModel summarises into a TrafficViewModel.
 */
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Core.ViewModels;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages;

public class UITrafficEvent : ITinyMessage
{
    public UITrafficEvent(List<DesktopDocumentForTraffic> newTrafficItems, int itemsInQueue)
    {
        NewTrafficItems = newTrafficItems;
        ItemsInQueue = itemsInQueue;
    }

    public List<DesktopDocumentForTraffic> NewTrafficItems { get; set; }
    public int ItemsInQueue { get; set; }

    public object Sender { get; private set; }

    /// <summary>
    /// Example: two items of 100 and 300 bytes taking 4 and 9 seconds, with 5 queued, give
    /// CountDocs 2, SizeDocs 400, MaxSeconds 9, TotalItems 7; an empty list yields MaxSeconds 0
    /// because Max would throw.
    /// </summary>
    public TrafficViewModel ToModel()
    {
        var trafficModel = new TrafficViewModel
        {
            CountDocs = NewTrafficItems.Count,
            SizeDocs = NewTrafficItems.Sum(d => d.SizeInBytesOnDiskDuringDownload),
            Documents = NewTrafficItems.Select(ti => ti.Map()),
            HasDocs = NewTrafficItems.Any(),
            MaxSeconds = NewTrafficItems.Any() ? NewTrafficItems.Max(d => d.SecondsToDownload) : 0,
            TotalItems = NewTrafficItems.Count + ItemsInQueue
        };
        return trafficModel;
    }
}
