/*
 * Keeps avatar metadata for each user in a SQLite table (by default "avatars.dat" under the file
 * metadata folder), keyed by the user's self link in its ToNullableString form. StoreAvatarData
 * replaces the user's row and then publishes a UIUserUpdatedEvent on the message hub, so listeners
 * learn about the change. Reads and deletes compare the same string form, so a link is found only
 * in the form it was stored in. Query retries once after a SQLite error, and fetch dates are
 * stored as Unix timestamps.
 */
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

public class AvatarStore : SqlLiteBase<AvatarDataToStore>, IStoreAvatar
{
    private readonly IMessageHub _tinyMessengerHub;
    private readonly ILogger _log;

    /// <summary>
    /// The default database name; the second constructor lets the name be given.
    /// </summary>
    public AvatarStore(IMessageHub tinyMessengerHub,
                       IConfiguration configuration,
                       IVelnelorDesktopLogger log,
                       IFileSystemWrapper fileSystemWrapper) : this(tinyMessengerHub,
                                                                    configuration,
                                                                    log,
                                                                    fileSystemWrapper,
                                                                    "avatars.dat")
    {
    }

    public AvatarStore(IMessageHub tinyMessengerHub, IConfiguration configuration, IVelnelorDesktopLogger log, IFileSystemWrapper fileSystemWrapper, string databaseName) :
        base(Path.Combine(configuration.FileMetadataFolderPath, databaseName))
    {
        _tinyMessengerHub = tinyMessengerHub;
        _log = log.GetLog<AvatarStore>();
        fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);
        fileSystemWrapper.CreateFolderIfNotExists(configuration.AvatarStorePath);
        InitialiseSqlSchema();

        // Creates the avatar table on startup so the first read or insert has a table to work on.
        ActionRunWithinWritableConnection(db => { db.CreateTable<AvatarDataToStore>(); });
    }

    // Store the avatar data
    public void StoreAvatarData(Uri avatarLink,
                                Uri userLink,
                                string? tempAvatarFileName,
                                DateTime lastModifiedDate)
    {
        // Delete avatar with key first
        ClearAvatarFor(userLink);

        // The row is built by AvatarMapper from the avatar link, the user link, the temporary file
        // name and the modified date.
        ActionRunWithinWritableConnection(db => { db.Insert(AvatarMapper.CreateAvatarData(avatarLink, userLink, tempAvatarFileName, lastModifiedDate)); });

        // The event is published after the insert, so a subscriber that reads the store finds the
        // new row.
        _tinyMessengerHub.PublishAsync(new UIUserUpdatedEvent(userLink, avatarLink, tempAvatarFileName));
    }

    public IEnumerable<T> Query<T>(string queryString, params object[] args) where T : new()
    {
        try
        {
            return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args)
                                                     .ToList());
        }
        catch (global::SQLite.SQLiteException e)
        {
            // Retries the read once after a 50 ms pause; if it fails again, the exception goes to
            // the caller.
            _log.LogWarning("TIMEOUT on sqllite, retry ONCE");
            VelnelorDesktopLogger.LogException(_log, e, true);
            Thread.Sleep(50);
            return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args)
                                                     .ToList());
        }
    }

    public Avatar? GetAvatarData(Uri userLink)
    {
        // StoreAvatarData clears the user's row before inserting a new one, which keeps at most
        // one row per link, as this SingleOrDefault lookup expects.
        var avatarDataToStore =
            RunWithinReadOnlyConnection(db => db.Table<AvatarDataToStore>()
                                                .SingleOrDefault(a => a.UserSelfLink == userLink.ToNullableString()));

        return avatarDataToStore == null ? null : AvatarMapper.Map(avatarDataToStore);
    }

    public void Clear()
    {
        // Deletes every avatar row for every user.
        ActionRunWithinWritableConnection(db => { db.DeleteAll<AvatarDataToStore>(); });
    }

    public void ClearAvatarFor(Uri selfLink)
    {
        var dataAtPath = RunWithinReadOnlyConnection(db => db.Table<AvatarDataToStore>()
                                                             .SingleOrDefault(a => a.UserSelfLink == selfLink.ToNullableString()));

        if (dataAtPath != null)
        {
            // The delete matches on the same ToNullableString form of the URI that the lookup
            // above compares against.
            string deleteCommand = $"DELETE FROM AvatarDataToStore WHERE UserSelfLink=?;";
            ActionRunWithinWritableConnection(db => { db.Execute(deleteCommand, selfLink.ToNullableString()); });
        }
    }

    public void UpdateAvatarFetchDate(int identityInStore, DateTime utcDate)
    {
        ActionRunWithinWritableConnection(db =>
        {
            // The date is written as a Unix timestamp on the row with the given Id; if no row has
            // that Id, nothing changes.
            db.Execute($"UPDATE AvatarDataToStore SET DateDownloadedUtc=? WHERE Id=?;", utcDate.ToUnixTimeStamp(), identityInStore);
        });
    }
}
