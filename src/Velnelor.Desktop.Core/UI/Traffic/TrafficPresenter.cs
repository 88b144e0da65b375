/*
 * Gathers the current upload and download items from the traffic counter and adds on-disk sizes
 * and time-remaining estimates for downloads. It then publishes them as a UITrafficEvent together
 * with the count of queued traffic commands. It runs on every TrafficQueueChangedEvent, or when
 * UpdateTraffic is called directly. The previous call's items and queue count are kept as a
 * baseline, used both to estimate download speed and to decide whether anything needs publishing.
 */
using System.Diagnostics.CodeAnalysis;
using FileInfoAbstraction = Velnelor.Desktop.Common.Abstractions.Common.FileInfoAbstraction;
using IFileSystemWrapper = Velnelor.Desktop.Common.Abstractions.Common.IFileSystemWrapper;

namespace Velnelor.Desktop.Core.UI.Traffic;

[ExcludeFromCodeCoverage]
public class TrafficPresenter : ITrafficPresenter
{
    private readonly ILogger _log;
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly ITrafficCounter _trafficCounterInMemory;
    private readonly IStatusIconPresenter _statusIconPresenter;
    private readonly IMessageHub _hub;
    private readonly ICommandProcessor _commandProcessor;
    /// <summary>
    /// Starts empty, so on a download's first appearance there is no earlier item to compare with,
    /// and its time estimate is left unset.
    /// </summary>
    private List<DesktopDocumentForTraffic> _oldTrafficItems;
    private int _oldtrafficItemsInQueue;

    public TrafficPresenter(IVelnelorDesktopLogger logger, IFileSystemWrapper fileSystemWrapper,
        ITrafficCounter trafficCounterInMemory, IStatusIconPresenter statusIconPresenter,
        IMessageHub hub, ICommandProcessor commandProcessor)
    {
        _log = logger.GetLog<TrafficPresenter>();
        _fileSystemWrapper = fileSystemWrapper;
        _trafficCounterInMemory = trafficCounterInMemory;
        _statusIconPresenter = statusIconPresenter;
        _hub = hub;
        _commandProcessor = commandProcessor;
        _oldTrafficItems = new List<DesktopDocumentForTraffic>();

        hub.Subscribe<TrafficQueueChangedEvent>(OnTrafficQueueChanged);
    }

    public void UpdateTraffic()
    {
        List<DesktopDocumentForTraffic> trafficData = GetDownloadingTraffic();
        trafficData.AddRange(GetDataForUploadingFiles());
        var newtrafficItemsInQueue = _commandProcessor.GetTrafficCommandCount();
        // Returns only when nothing is active now and nothing was active last time. So one final
        // empty event is still published when traffic ends, and later idle calls do nothing.
        if (!trafficData.Any() && !_oldTrafficItems.Any() && newtrafficItemsInQueue < 1 &&
            _oldtrafficItemsInQueue < 1)
        {
            return;
        }

        // Runs before _oldTrafficItems is replaced, so each download is compared with the
        // previously published snapshot.
        DecorateDownloadWithTimeRemaining(trafficData);

        _statusIconPresenter.ShowIconForChangedTraffic(trafficData);

        // New DesktopDocumentForTraffic instances are built from each item. That list is both
        // published and kept as the next call's baseline.
        List<DesktopDocumentForTraffic> newTrafficItems =
            trafficData.Select(oti => new DesktopDocumentForTraffic(oti)).ToList();
        _hub.Publish(new UITrafficEvent(newTrafficItems, newtrafficItemsInQueue));
        _oldTrafficItems = newTrafficItems;
        _oldtrafficItemsInQueue = newtrafficItemsInQueue;
    }

    private void OnTrafficQueueChanged(TrafficQueueChangedEvent obj)
    {
        UpdateTraffic();
    }

    private IEnumerable<DesktopDocumentForTraffic> GetDataForUploadingFiles()
    {
        return _trafficCounterInMemory.UploadingDocuments.ToList();
    }

    private List<DesktopDocumentForTraffic> GetDownloadingTraffic()
    {
        var downloadingDocData = _trafficCounterInMemory.DownloadingDocuments.ToList();
        _log.Trace($"Found {downloadingDocData.Count()} documents currently downloading");

        List<DesktopDocumentForTraffic> downloadDataWithFileSizes = downloadingDocData.Any()
            ? GetDataForDownloadFiles(
                downloadingDocData).ToList()
            : new List<DesktopDocumentForTraffic>();

        _log.Trace(
            $"Returning {downloadDataWithFileSizes.Count()} documents with updated file size on disk");

        return downloadDataWithFileSizes;
    }

    private IEnumerable<DesktopDocumentForTraffic> GetDataForDownloadFiles(
        IEnumerable<DesktopDocumentForTraffic> downloadingDocData)
    {
        foreach (DesktopDocumentForTraffic dd in downloadingDocData)
        {
            // Downloads with no file path are logged and left out of the result.
            if (!string.IsNullOrWhiteSpace(dd.FilePath))
            {
                FileInfoAbstraction? fileInfo = _fileSystemWrapper.GetFileInfo(dd.FilePath);
                if (fileInfo != null)
                {
                    _log.LogDebug("FILE CHANGE {0} {1} {2} {3}", dd.SelfLink, dd.FileName, dd.FilePath,
                        dd.DownloadCompletePercentage);
                    dd.UpdateSizeDuringDownload(fileInfo);
                    yield return dd;
                }
                else
                {
                    _log.LogDebug("EMPTY FILE {0} {1} {2} {3}", dd.SelfLink, dd.FileName, dd.FilePath,
                        dd.DownloadCompletePercentage);
                    // A file not yet on disk is treated as size zero, so the item still appears.
                    dd.UpdateSizeDuringDownload(new FileInfoAbstraction { SizeOnDisk = 0 });
                    yield return dd;
                }
            }
            else
            {
                _log.LogDebug("NO FILEPATH {0} {1} {2}", dd.SelfLink, dd.FileName,
                    dd.DownloadCompletePercentage);
            }
        }
    }

    private void DecorateDownloadWithTimeRemaining(IEnumerable<DesktopDocumentForTraffic> newTrafficItems)
    {
        // Only downloads are estimated; uploads keep whatever SecondsToDownload they arrived with.
        foreach (DesktopDocumentForTraffic oti in newTrafficItems.Where(nti =>
                     nti.Direction == TrafficDirection.Download))
        {
            // The matching previous item is found by absolute SelfLink URI. If several match, the
            // last one wins.
            DesktopDocumentForTraffic ti =
                _oldTrafficItems.LastOrDefault(ti =>
                    ti.SelfLink.AbsoluteUri == oti.SelfLink.AbsoluteUri &&
                    ti.Direction == TrafficDirection.Download);
            if (ti != null)
            {
                var completePercentageDiff = oti.DownloadCompletePercentage - ti.DownloadCompletePercentage;
                _log.LogDebug("traffic diff old:" + ti.DownloadCompletePercentage +
                              " new:" + oti.DownloadCompletePercentage);
                // Progress of less than one percentage point keeps the previous estimate rather
                // than dividing by a tiny rate.
                if (completePercentageDiff < 1)
                {
                    oti.SecondsToDownload = ti.SecondsToDownload;
                    continue;
                }

                var secondDiff = (int)(oti.DownloadCompletePercentageDateTime - ti.DownloadCompletePercentageDateTime).TotalSeconds;
                _log.LogDebug("traffic diff seconds:" + secondDiff);
                // Clamped to at least one second, avoiding division by zero when both readings
                // fall within the same truncated second.
                if (secondDiff < 1)
                {
                    secondDiff = 1;
                }

                // Remaining percent is divided by percent per second. For example, going from 20%
                // to 30% over 5 s gives 2%/s, so 70% left gives 35 s.
                oti.SecondsToDownload = (int)((100 - oti.DownloadCompletePercentage) /
                                              ((double)completePercentageDiff / secondDiff));

                //protect against having to find a new file in the 'finishing' stage
                //that kind of hides the time from the user
                if (ti.SecondsToDownload != 0 && oti.SecondsToDownload > ti.SecondsToDownload)
                {
                    // Once an estimate exists it can only shrink. For example, a previous 35 s
                    // with a new 50 s stays at 35 s.
                    oti.SecondsToDownload = ti.SecondsToDownload;
                }
            }
        }
    }
}
