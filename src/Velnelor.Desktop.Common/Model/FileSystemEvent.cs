using System;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A change the file watcher saw on a downloaded file; it happened when it was created.
    /// </summary>
    public class FileSystemEvent
    {
        public DateTime ChangeDateTime { get; set; } = DateTime.UtcNow;
        public FileSystemEventType ChangeType { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
    }
}
