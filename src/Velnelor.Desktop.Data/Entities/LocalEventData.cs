/*
 * Stores a local change event as a SQLite row. It is indexed on both SelfLink and FilePath so it
 * can be looked up either way. ProcessingStatus has no MaxLength attribute.
 */
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Model;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class LocalEventData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        [Indexed, MaxLength(255)]
        public string SelfLink { get; set; }
        
        [Indexed, MaxLength(255)]
        public string FilePath { get; set; }
        
        [MaxLength(25)]
        public string ChangeType { get; set; }
        
        public long ChangeDateTime { get; set; }
        
        public string ProcessingStatus { get; set; }
    }
}
