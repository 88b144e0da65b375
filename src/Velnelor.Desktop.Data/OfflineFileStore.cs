/*
 * Keeps offline-file records in a SQLite table under the metadata folder, using the base class's
 * read-only and writable connection helpers. Lookups load the whole table into memory and match on
 * the document link or the offline item link, mapping rows to documents. Inserts and removals
 * publish UI events on the message hub, while updates only change size and extension.
 * MigrateOfflineFiles moves rows from an OfflineFileData table left in the recent-files database
 * into this store, then drops that table.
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
using SQLite;

namespace Velnelor.Desktop.Data;

public class OfflineFileStore : SqlLiteStoreBase<OfflineFileData>, IOfflineFileStore
{
    private readonly IConfiguration _configuration;
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly IMessageHub _tinyMessenger;
    private readonly ILogger _log;

    public OfflineFileStore(
        IConfiguration configuration,
        IFileSystemWrapper fileSystemWrapper,
        IMessageHub tinyMessenger) : this(configuration, fileSystemWrapper, tinyMessenger, "offline.dat", true)
    {
    }

    /// <summary>
    /// Lets migration open a second store on another database file with createDbTable false, so an
    /// absent table there can be detected instead of being created empty.
    /// </summary>
    private OfflineFileStore(IConfiguration configuration, IFileSystemWrapper fileSystemWrapper, IMessageHub tinyMessenger, string databaseFile, bool createDbTable)
        : base(Path.Combine(configuration.FileMetadataFolderPath, databaseFile))
    {
        _configuration = configuration;
        _fileSystemWrapper = fileSystemWrapper;
        _tinyMessenger = tinyMessenger;
        _log = VelnelorDesktopLogger.GetALog<OfflineFileStore>();

        fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);

        if (createDbTable)
        {
            InitialiseSqlSchema();

            // Runs after the schema setup, in a writable connection, so the OfflineFileData table
            // exists before any read or insert.
            ActionRunWithinWritableConnection(db => db.CreateTable<OfflineFileData>());
        }
    }

    public void MigrateOfflineFiles()
    {
        try
        {
            // Opens recent.dat through the private constructor, so no table is created in it.
            var recentFileMessenger = new OfflineFileStore(_configuration, _fileSystemWrapper, _tinyMessenger, "recent.dat", false);

            // A count below 1 means recent.dat has no OfflineFileData table, so the method returns
            // before either store is touched.
            if (recentFileMessenger.RunWithinReadOnlyConnection(
                    db => db.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name='OfflineFileData'")) <
                1)
            {
                return;
            }

            _log.LogDebug("Migration of offline store");

            var recentFileMessengers = recentFileMessenger.All().ToList();

            // Current offline rows are flushed only when the old table holds rows, so an empty old
            // table leaves this store's data intact.
            if (recentFileMessengers.Any())
            {
                FlushAll();
                foreach (var recentFile in recentFileMessengers)
                {
                    // Each row goes through AddOrUpdateOfflineFile, so each insert publishes
                    // UIOfflineAddedEvent; a link repeated in the old rows is updated on its
                    // second occurrence instead.
                    AddOrUpdateOfflineFile(recentFile);
                }
            }

            recentFileMessenger.FlushAll();

            // Dropping the old table makes the sqlite_master check fail on later runs, so
            // migration happens at most once.
            recentFileMessenger.ActionRunWithinWritableConnection(db => { db.DropTable<OfflineFileData>(); });

            _log.LogDebug("Migration of offline store finished");
        }
        catch (Exception ex)
        {
            // Exceptions are logged at debug level and not rethrown, so startup continues from
            // whatever step had been reached.
            _log.LogDebug("Offline store migration ended prematurely", ex);
        }
    }

    public OfflineDocument Get(Uri documentSelfLink)
    {
        // Matches on the link's string form; SingleOrDefault throws if two rows share the link.
        var offlineFileData = GetOfflineFileDatas().SingleOrDefault(ofd => ofd.SelfLink == documentSelfLink.ToString());

        if (offlineFileData != null)
        {
            return offlineFileData.Map();
        }

        return null;
    }

    public OfflineDocument GetByOfflineUri(Uri offlineSelfLink)
    {
        var offlineFileData = GetOfflineFileDatas().SingleOrDefault(ofd => ofd.OfflineItemLink == offlineSelfLink.ToString());

        if (offlineFileData != null)
        {
            return offlineFileData.Map();
        }

        return null;
    }

    public void FlushAll()
    {
        _log.LogDebug("Flushing All");

        DeleteAll();

        _log.LogDebug("Flushed All");
    }

    public IEnumerable<OfflineDocument> GetOfflineFiles()
    {
        _log.LogDebug("Getting offline files");
        // The table read finishes here, but the mapping runs lazily when the caller enumerates the
        // result.
        var offlineDocuments = GetOfflineFileDatas().Select(OfflineFileMapper.Map);
        _log.LogDebug("Got offline files");
        return offlineDocuments;
    }

    public void AddOrUpdateOfflineFile(OfflineFileData offlineFileData)
    {
        _log.LogDebug("Adding or updating offline file {0}", offlineFileData.SelfLink);

        var offlineFiles = GetOfflineFileDatas();

        // The existence check uses a separate read before the writable connection opens, and it
        // decides between insert and update.
        var found = offlineFiles.Any(ofd => ofd.SelfLink == offlineFileData.SelfLink);

        ActionRunWithinWritableConnection(db =>
        {
            if (!found)
            {
                db.Insert(offlineFileData);

                _log.LogDebug("Added offline file {0}", offlineFileData.SelfLink);

                // The added event is published only on insert, not on update.
                _tinyMessenger.Publish(new UIOfflineAddedEvent(offlineFileData.SelfLink.ToUriFromNullable()));
                return;
            }

            // An update changes only FileSize and FileExtension, so the stored OfflineItemLink and
            // the other columns keep their values.
            db.Execute("UPDATE OfflineFileData SET FileSize = ?, FileExtension = ? WHERE SelfLink = ?",
                offlineFileData.FileSize,
                offlineFileData.FileExtension,
                offlineFileData.SelfLink);

            _log.LogDebug("Updated offline file {0}", offlineFileData.SelfLink);
        });
    }

    public void RemoveOfflineFileByDocumentUri(Uri documentSelfLink)
    {
        _log.LogDebug("Removing offline file {0}", documentSelfLink);

        Delete<OfflineFileData>(ofd => ofd.SelfLink == documentSelfLink.ToNullableString());

        _log.LogDebug("Removed offline file {0}", documentSelfLink);

        // Published even when no row matched the link.
        _tinyMessenger.Publish(new UIOfflineRemovedEvent(documentSelfLink));
    }

    public void RemoveOfflineFileByOfflineUri(Uri offlineSelfLink)
    {
        _log.LogDebug("Removing offline file by offline self link {0}", offlineSelfLink);

        // Reads the whole table and matches on OfflineItemLink in memory; duplicates make
        // SingleOrDefault throw.
        var offlineFileData = RunWithinReadOnlyConnection(db => db.Table<OfflineFileData>().AsEnumerable().SingleOrDefault(o => o.OfflineItemLink == offlineSelfLink.ToNullableString()));

        if (offlineFileData != null)
        {
            // Delegates to the document-link removal so that the removed event is published; when
            // nothing matches, only the log lines run.
            RemoveOfflineFileByDocumentUri(offlineFileData.SelfLink.ToUriFromNullable());
        }

        _log.LogDebug("Removed offline file by offline self link {0}", offlineSelfLink);
    }

    /// <summary>
    /// ToList materialises the rows inside the connection, so callers can enumerate them after it
    /// is released.
    /// </summary>
    private IEnumerable<OfflineFileData> GetOfflineFileDatas()
    {
        return RunWithinReadOnlyConnection(db => db.Table<OfflineFileData>().ToList());
    }
}
