/*
 * Stores one offline-available file per SelfLink, its primary key. A second row cannot share that
 * link.
 */
namespace Velnelor.Desktop.Data.Entities
{
    using global::SQLite;

    public class OfflineFileData
    {
        [PrimaryKey, MaxLength(255)]
        public string SelfLink { get; set; }

        [MaxLength(255)]
        public string FileName { get; set; }

        public string WebLink { get; set; }

        public long FileSize { get; set; }

        public string FileExtension { get; set; }

        public string OfflineItemLink { get; set; }
    }
}
