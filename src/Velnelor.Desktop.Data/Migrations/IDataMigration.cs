/*
 * Declares one-time data migrations: a SQLite update, the avatar store and the offline files.
 */
namespace Velnelor.Desktop.Data.Migrations;

public interface IDataMigration
{
    void UpdateSqlLiteOneTime();
    void MigrateAvatarStore();

    void MigrateOfflineFiles();
}
