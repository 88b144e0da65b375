/*
 * Converts recently opened files between the RecentDocument model and the stored row. Links are
 * stored as strings and OpenedAt as a Unix timestamp.
 */
namespace Velnelor.Desktop.Data.Mappers;

using System;
using global::Velnelor.Desktop.Common.Extensions;
using global::Velnelor.Desktop.Common.Model;
using global::Velnelor.Desktop.Data.Entities;

public static class RecentFileMapper
{
    /// <summary>
    /// SelfLink and WebLink go straight into new Uri, so the stored values must be non-null
    /// absolute URI strings, or the constructor throws. A blank DeleteLink becomes null.
    /// </summary>
    public static RecentDocument Map(this RecentFileData recentFileData)
    {
        return new RecentDocument
        {
            SelfLink = new Uri(recentFileData.SelfLink),
            OpenedAt = recentFileData.LastOpenedTimestamp.ToDateTime(),
            FileName = recentFileData.FileName,
            WebLink = new Uri(recentFileData.WebLink),
            FileSize = recentFileData.FileSize,
            Extension = recentFileData.FileExtension,
            DeleteLink = string.IsNullOrWhiteSpace(recentFileData.DeleteLink) ? null : new Uri(recentFileData.DeleteLink)
        };
    }

    /// <summary>
    /// A null DeleteLink is stored as an empty string, which the reverse Map reads back as null.
    /// SelfLink and WebLink must be non-null, since ToString is called on them directly.
    /// </summary>
    public static RecentFileData Map(this RecentDocument recentFile)
    {
        return new RecentFileData
        {
            FileName = recentFile.FileName,
            LastOpenedTimestamp = recentFile.OpenedAt.ToUnixTimeStamp(),
            SelfLink = recentFile.SelfLink.ToString(),
            WebLink = recentFile.WebLink.ToString(),
            FileSize = recentFile.FileSize,
            FileExtension = recentFile.Extension,
            DeleteLink = recentFile.DeleteLink != null ? recentFile.DeleteLink.ToString() : string.Empty
        };
    }
}
