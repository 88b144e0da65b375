/*
 * Converts file system events and local events between their models and the string and timestamp
 * rows kept in the store. Enum values are saved as their names with ToString and read back with
 * ParseEnum. Date values go through ToUnixTimeStamp and ToDateTime.
 */
namespace Velnelor.Desktop.Data.Mappers;

using System;
using global::Velnelor.Desktop.Common.Extensions;
using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;

public static class Mappers
{
    /// <summary>
    /// FileSize and FilePath are copied unchanged, and ChangeType is written as its enum name.
    /// </summary>
    public static FileSystemEventInStore Map(this FileSystemEvent fileSystemEvent)
    {
        return new FileSystemEventInStore
        {
            FilePath = fileSystemEvent.FilePath,
            ChangeType = fileSystemEvent.ChangeType.ToString(),
            ChangeDateTime = fileSystemEvent.ChangeDateTime.ToUnixTimeStamp(),
            FileSize = fileSystemEvent.FileSize
        };
    }

    /// <summary>
    /// ParseEnum must recognise the stored ChangeType string as a FileSystemEventType name, which
    /// holds for strings written by the opposite Map.
    /// </summary>
    public static FileSystemEvent Map(this FileSystemEventInStore foundEvent)
    {
        return new FileSystemEvent
        {
            FilePath = foundEvent.FilePath,
            ChangeType = foundEvent.ChangeType.ParseEnum<FileSystemEventType>(),
            ChangeDateTime = foundEvent.ChangeDateTime.ToDateTime(),
            FileSize = foundEvent.FileSize
        };
    }

    /// <summary>
    /// A null SelfLink is written as an empty string, and the reverse Map turns that empty string
    /// back into null.
    /// </summary>
    public static LocalEventData Map(this LocalEvent localEvent)
    {
        return new LocalEventData
        {
            FilePath = localEvent.FilePath,
            ChangeType = localEvent.ChangeType.ToString(),
            SelfLink = localEvent.SelfLink != null ? localEvent.SelfLink.ToString() : string.Empty,
            ChangeDateTime = localEvent.ChangeDateTime.ToUnixTimeStamp(),
            ProcessingStatus = localEvent.ProcessingStatus.ToString()
        };
    }

    /// <summary>
    /// A stored ProcessingStatus of null becomes LocalEventProcessingStatus.Default instead of
    /// reaching ParseEnum. StoreRowId is set only in this direction, from the row Id, so the model
    /// can refer back to its row.
    /// </summary>
    public static LocalEvent Map(this LocalEventData localEventData)
    {
        return new LocalEvent {
            ChangeType = localEventData.ChangeType.ParseEnum<FileSystemEventType>(),
            FilePath = localEventData.FilePath,
            SelfLink = string.IsNullOrEmpty(localEventData.SelfLink) ? null : new Uri(localEventData.SelfLink),
            ChangeDateTime = localEventData.ChangeDateTime.ToDateTime(),
            ProcessingStatus = localEventData.ProcessingStatus == null ? LocalEventProcessingStatus.Default : localEventData.ProcessingStatus.ParseEnum<LocalEventProcessingStatus>(),
            StoreRowId = localEventData.Id
        };
    }
}
