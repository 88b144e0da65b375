/*
 * Keeps recently opened documents in the recent.dat SQLite store, using the base class's All and
 * Delete helpers. Every read loads all rows into memory and then maps, sorts or filters them.
 * Adding or updating writes the row and then publishes UIRecentAddedEvent with the document's
 * position in the newest-first order. The size limit applies only when reading through
 * GetRecentFiles; rows beyond it stay in the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Events;
using Velnelor.Desktop.Data.Mappers;
using Velnelor.Desktop.Data.SQLite;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data;

public class RecentFileStore : SqlLiteStoreBase<RecentFileData>, IRecentFileStore
{
    private readonly IMessageHub _tinyMessenger;
    private readonly int _maxNumberOfRecentlyOpenedFiles;
    private readonly ILogger _log;

    public RecentFileStore(
        IConfiguration configuration,
        IFileSystemWrapper fileSystemWrapper,
        IMessageHub tinyMessenger) : base(Path.Combine(configuration.FileMetadataFolderPath, "recent.dat"))
    {
        _tinyMessenger = tinyMessenger;
        _log = VelnelorDesktopLogger.GetALog<RecentFileStore>();
        _maxNumberOfRecentlyOpenedFiles = configuration.MaxNumberOfRecentlyOpenedFiles;

        fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);
        InitialiseSqlSchema();
    }

    public IEnumerable<RecentDocument> GetRecentFiles()
    {
        _log.LogDebug("Getting recent files");

        // Maps, sorts newest first, and then takes the limit: with a limit of 10 and 15 rows, the
        // 10 most recently opened come back.
        var recentFiles = GetRecentFileDatas()
            .Select(r => r.Map())
            .OrderByDescending(f => f.OpenedAt)
            .Take(_maxNumberOfRecentlyOpenedFiles);

        _log.LogDebug("Got recent files");

        return recentFiles;
    }

    public IEnumerable<RecentDocument> GetLatestRecentFiles(int ageInDays)
    {
        _log.LogDebug("Getting recent files {0} days old", ageInDays);

        // ageInDays 7 gives a UTC threshold 168 hours back; a document opened exactly at the
        // threshold is excluded by the strict comparison.
        var recentFileDateThreshold = DateTime.UtcNow.Subtract(new TimeSpan(ageInDays, 0, 0, 0));

        var recentFiles = GetRecentFileDatas()
            .Select(RecentFileMapper.Map)
            .Where(r => r.OpenedAt > recentFileDateThreshold);

        _log.LogDebug("Got recent files {0} days old", ageInDays);

        return recentFiles;
    }

    public void AddOrUpdateRecentFile(RecentDocument recentFile)
    {
        _log.LogDebug("Adding or updating recent files {0} ", recentFile.SelfLink);

        var recentFileData = recentFile.Map();

        // The loaded list is kept so that, after the write, the event index can be computed
        // without another read.
        var recentFileDataList = GetRecentFileDatas().ToList();

        var found = recentFileDataList.Any(rfd => rfd.SelfLink == recentFileData.SelfLink);

        ActionRunWithinWritableConnection(
            db =>
            {
                if (!found)
                {
                    db.Insert(recentFileData);
                    _log.LogDebug("Added recent files {0} ", recentFile.SelfLink);
                    return;
                }

                // An update changes only the open timestamp and the delete link.
                db.Execute("UPDATE RecentFileData SET LastOpenedTimestamp = ?, DeleteLink = ? WHERE SelfLink = ?",
                    recentFile.OpenedAt.ToUnixTimeStamp(),
                    recentFile.DeleteLink?.ToString(),
                    recentFile.SelfLink?.ToString());

                _log.LogDebug("Updated recent files {0} ", recentFile.SelfLink);
            });

        if (found)
        {
            // Refreshes the in-memory copy so the ordering below reflects the new open time.
            var val = recentFileDataList.Single(rfd => rfd.SelfLink == recentFileData.SelfLink);
            val.LastOpenedTimestamp = recentFile.OpenedAt.ToUnixTimeStamp();
        }
        else
        {
            recentFileDataList.Add(recentFileData);
        }

        var recentFileDateListByOpenedDate = recentFileDataList.OrderByDescending(x => x.LastOpenedTimestamp).ToList();
        // When IndexOf does not match the mapped record, the result -1 becomes 0, the top
        // position.
        var index = recentFileDateListByOpenedDate.IndexOf(recentFileData);

        if (index < 0)
        {
            index = 0;
        }

        // Published after the write for both insert and update.
        _tinyMessenger.Publish(new UIRecentAddedEvent(recentFile.SelfLink, index));
    }

    public void FlushAll()
    {
        _log.LogDebug("Flushing All");

        DeleteAll();

        _log.LogDebug("Flushed All");
    }

    public void Delete(Uri documentUri)
    {
        _log.LogDebug("Deleting {0}", documentUri);

        Delete<RecentFileData>(r => r.SelfLink == documentUri.ToNullableString());

        _log.LogDebug("Deleted {0}", documentUri);
    }

    public void DeleteAllRecentExcept(IEnumerable<Uri> selfLinks)
    {
        _log.LogDebug("Deleting except");

        // All() is read once, then each row not kept is deleted with its own call.
        foreach (var recentfile in All())
        {
            // Compares by the link's string form against the stored string, so a link stored in another form
            // is deleted; an empty set deletes every record.
            if (selfLinks.Any(x => x.ToString() == recentfile.SelfLink))
            {
                continue;
            }

            Delete<RecentFileData>(x => x.SelfLink == recentfile.SelfLink);
        }

        _log.LogDebug("Deleted except");
    }

    public RecentDocument Get(Uri documentSelfLink)
    {
        // Compares the string form of the link; SingleOrDefault throws if two rows share it.
        var recentFileData = GetRecentFileDatas().SingleOrDefault(x => x.SelfLink == documentSelfLink.ToString());

        if (recentFileData == null)
        {
            return null;
        }

        return recentFileData.Map();
    }

    private IEnumerable<RecentFileData> GetRecentFileDatas()
    {
        // ToList materialises the rows so later LINQ runs in memory.
        return All().ToList();
    }
}
