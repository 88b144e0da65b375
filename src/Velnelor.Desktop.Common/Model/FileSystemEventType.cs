/*
 * Kinds of local file events, from filesystem changes to Downloaded and Pause.
 */
namespace Velnelor.Desktop.Common.Model
{
    public enum FileSystemEventType
    {
        Created,
        Changed,
        Deleted,
        Renamed,
        Downloaded,
        Pause
    }
}
