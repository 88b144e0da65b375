/*
 * Builds one LocalEvent from one FileSystemEvent passed in by the caller.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.TimedComponents
{
    public interface ILocalEventFactory
    {
        LocalEvent Create(FileSystemEvent fileSystemEvent);
    }
}
