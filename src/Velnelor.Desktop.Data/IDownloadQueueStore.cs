/*
 * Declares the download queue. Entries are added as a scheme URI, then picked, updated, removed or
 * cleared by self URI, including clearing entries older than a day or still marked as downloading.
 */
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data
{
    public interface IDownloadQueueStore
    {
        int CountOfPendingDownloads { get; }
        void Enqueue(string velnelorSchemeUri);
        
        void Clear();
        
        void ClearIfOlderThanOneDay();
        
        VelnelorDocumentToDownload PickFirstPendingItemInQueue();
        void UpdateStatus(string selfUri, VelnelorDocumentToDownloadStatus velnelorDocumentToDownloadStatus);
        
        void Remove(string selfUri);

        void ClearIfDownloading();
    }
}
