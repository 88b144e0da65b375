/*
 * Runs data migrations for the client's local stores, with one method for each migration that
 * hands the work to a store. The schema update gives the recent-file and offline-file stores to
 * the metadata store, and offline files are migrated by their own store. Avatars are moved between
 * two file-backed stores that are built inside the method. The class keeps no state apart from the
 * injected dependencies.
 */
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Data.Migrations
{
    public class DataMigration : IDataMigration
    {
        private readonly IMetaDataStore _metaDataStore;
        private readonly IRecentFileStore _recentFileStore;
        private readonly IOfflineFileStore _offlineFileStore;
        private readonly IConfiguration _configuration;
        private readonly IFileSystemWrapper _fileSystemWrapper;

        public DataMigration(IMetaDataStore metaDataStore,
                             IRecentFileStore recentFileStore,
                             IOfflineFileStore offlineFileStore,
                             IConfiguration configuration,
                             IFileSystemWrapper fileSystemWrapper)
        {
            _metaDataStore = metaDataStore;
            _recentFileStore = recentFileStore;
            _offlineFileStore = offlineFileStore;
            _configuration = configuration;
            _fileSystemWrapper = fileSystemWrapper;
        }

        public void UpdateSqlLiteOneTime()
        {
            _metaDataStore.MigrateAnyExistingOldSchema(_recentFileStore, _offlineFileStore);
        }

        public void MigrateAvatarStore()
        {
            // Both stores are built from the same configuration and file system wrapper and differ
            // only by file name. Migrate receives the metadata store first and the avatar store
            // second.
            var metadataStore = new AvatarMigrationStore(_configuration, _fileSystemWrapper, "metadata.dat");
            var avatarStore = new AvatarMigrationStore(_configuration, _fileSystemWrapper, "avatars.dat");
            AvatarMigrationStore.Migrate(metadataStore, avatarStore);
        }

        public void MigrateOfflineFiles()
        {
            _offlineFileStore.MigrateOfflineFiles();
        }
    }
}
