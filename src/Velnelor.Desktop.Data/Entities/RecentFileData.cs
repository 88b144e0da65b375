namespace Velnelor.Desktop.Data.Entities
{
    using global::SQLite;

    /// <summary>
    /// Keyed by SelfLink, so each file appears once. LastOpenedTimestamp is indexed, which supports
    /// ordering or filtering by when a file was last opened.
    /// </summary>
    public class RecentFileData
    {
        [PrimaryKey, MaxLength(255)]
        public string SelfLink { get; set; }

        [MaxLength(255)]
        public string FileName { get; set; }

        [Indexed]
        public long LastOpenedTimestamp { get; set; }

        public string WebLink { get; set; }

        public long FileSize { get; set; }

        public string FileExtension { get; set; }

        public string DeleteLink { get; set; }
    }
}
