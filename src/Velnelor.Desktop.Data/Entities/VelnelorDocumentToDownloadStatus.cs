/*
 * Two states for a document queued for download: Pending, then Downloading.
 */
namespace Velnelor.Desktop.Data.Entities;

public enum VelnelorDocumentToDownloadStatus
{
    Pending,
    Downloading
}
