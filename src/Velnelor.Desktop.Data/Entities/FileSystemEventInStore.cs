/*
 * Holds one queued file-system change as a SQLite row. FilePath is indexed to speed up lookups by
 * path.
 */
using System.Security.Cryptography;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class FileSystemEventInStore
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        [MaxLength(255), Indexed]
        public string FilePath { get; set; }
        
        [MaxLength(25)]
        public string ChangeType { get; set; }
        
        /// <summary>
        /// The time is stored as a long, not a DateTime.
        /// </summary>
        public long ChangeDateTime { get; set; }
        
        public long FileSize { get; set; }
    }
}
