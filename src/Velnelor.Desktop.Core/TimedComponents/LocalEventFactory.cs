using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.TimedComponents;

/// <summary>
///     This class is responsible for creating instance of LocalEvents.
/// </summary>
public class LocalEventFactory : ILocalEventFactory
{
    private readonly IMetaDataStore _metaDataStore;

    public LocalEventFactory(IMetaDataStore metaDataStore)
    {
        _metaDataStore = metaDataStore;
    }

    /// <summary>
    ///     Creates an instance of a LocalEvent, which is made up of a filesystem event and the filesystem metadata for the
    ///     file
    ///     that the FileSystem event concerns
    /// </summary>
    /// <param name="fileSystemEvent"></param>
    /// <returns>An instance of a LocalEvent</returns>
    public LocalEvent Create(FileSystemEvent fileSystemEvent)
    {
        // The metadata may be null if the file is no longer tracked; LocalEvent receives it as it
        // is.
        var metadata = _metaDataStore.GetDesktopFileFor(fileSystemEvent.FilePath);
        return new LocalEvent(fileSystemEvent, metadata);
    }
}
