/*
 * A SQLite store of AvatarDataToStore rows whose database name is passed in and placed under the
 * file metadata folder; it is used to move avatar rows from one database into another. The
 * constructor creates the metadata and avatar folders, initialises the schema and creates the
 * table. Migrate checks sqlite_master for the table in the old store, saves each row into the new
 * store, then drops the old table. Save and ClearAvatarFor match a user link in several string
 * forms, so a row stored under any of them is replaced.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.SQLite;

namespace Velnelor.Desktop.Data;

public class AvatarMigrationStore : SqlLiteBase<AvatarDataToStore>
{
    public AvatarMigrationStore(IConfiguration configuration, IFileSystemWrapper fileSystemWrapper, string databaseName) : base(
        Path.Combine(configuration.FileMetadataFolderPath, databaseName))
    {
        fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);
        fileSystemWrapper.CreateFolderIfNotExists(configuration.AvatarStorePath);
        InitialiseSqlSchema();

        // The table is created here, so the new store has it before Migrate saves into it.
        ActionRunWithinWritableConnection(db => { db.CreateTable<AvatarDataToStore>(); });
    }

    public static void Migrate(AvatarMigrationStore oldStore, AvatarMigrationStore newStore)
    {
        // Asks SQLite's catalogue whether the old database has the avatar table; without it there
        // is nothing to copy.
        var doesExist = oldStore.Execute<bool>("SELECT 1 FROM sqlite_master WHERE type='table' AND name='AvatarDataToStore'");
        if (!doesExist)
        {
            return;
        }

        var allAvatars = oldStore.Query<AvatarDataToStore>("SELECT * FROM AvatarDataToStore");

        foreach (var avatar in allAvatars)
        {
            // Save first clears any row with the same user link, so duplicate links in the old
            // table leave only the last one copied.
            newStore.Save(avatar);
        }

        // The old table is dropped only after every row is saved; if a Save throws, the exception
        // leaves the table in place and Migrate can run again.
        oldStore.Execute("DROP TABLE AvatarDataToStore");
    }

    public void Save(AvatarDataToStore avatar)
    {
        ClearAvatarFor(new Uri(avatar.UserSelfLink));

        ActionRunWithinWritableConnection(db => { db.Insert(avatar); });
    }

    public void ClearAvatarFor(Uri selfLink)
    {
        var originalLink = selfLink.OriginalString;
        var canonicalLink = selfLink.ToNullableString();
        // The lookup compares the original string and the ToNullableString form; the delete below
        // also removes rows stored under the AbsoluteUri form, but only if the lookup found a row.
        var dataAtPath = RunWithinReadOnlyConnection(db => db.Table<AvatarDataToStore>()
                                                             .FirstOrDefault(a => a.UserSelfLink == originalLink || a.UserSelfLink == canonicalLink));

        if (dataAtPath != null)
        {
            string deleteCommand = $"DELETE FROM AvatarDataToStore WHERE UserSelfLink=? OR UserSelfLink=? OR UserSelfLink=?;";
            ActionRunWithinWritableConnection(db => { db.Execute(deleteCommand, originalLink, canonicalLink, selfLink.AbsoluteUri); });
        }
    }

    public IEnumerable<T> Query<T>(string queryString, params object[] args) where T : new()
    {
        try
        {
            return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args).ToList());
        }
        catch (global::SQLite.SQLiteException)
        {
            // One retry after a 50 ms pause; a second SQLiteException is not caught and goes to
            // the caller.
            Thread.Sleep(50);
            return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args).ToList());
        }
    }

    public void Execute(string command, params object[] parameters)
    {
        ActionRunWithinWritableConnection(db => { db.Execute(command, parameters); });
    }

    public T Execute<T>(string query)
    {
        return ExecuteScalar<T>(query);
    }
}
