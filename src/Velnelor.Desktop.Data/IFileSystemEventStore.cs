using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Data
{
    public interface IFileSystemEventStore
    {
        /// <summary>
        /// PopEvent and Add use the domain FileSystemEvent type, not the stored row type.
        /// </summary>
        FileSystemEvent PopEvent();
        
        void Add(FileSystemEvent fileSystemEvent);
        
        void DeleteAll();
    }
}
