/*
 * Removes every piece of stored user data in one call: recent and offline lists, credentials, user
 * settings, metadata, avatars, the download queue, downloaded content, local events and file
 * system events. Nothing is kept back, unlike the selective clean-up done at startup.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.Housekeeping
{
    public class UserDataCleaner : IUserDataCleaner
    {
        private readonly IRecentFileStore _recentFileStore;
        private readonly ICredentialsManager _credentialsManager;
        private readonly IUserSettingStore _userSettingStore;
        private readonly IMetaDataStore _metaDataStore;
        private readonly IDownloadQueueStore _downloadQueue;
        private readonly IContentManager _contentManager;
        private readonly ILocalEventStore _localEventStore;
        private readonly IFileSystemEventStore _fileSystemEventStore;
        private readonly IStoreAvatar _avatarStore;
        private readonly IOfflineFileStore _offlineFilestore;

        public UserDataCleaner(
            IRecentFileStore recentFileStore,
            ICredentialsManager credentialsManager,
            IUserSettingStore userSettingStore,
            IMetaDataStore metaDataStore,
            IDownloadQueueStore downloadQueue,
            IContentManager contentManager,
            ILocalEventStore localEventStore,
            IFileSystemEventStore fileSystemEventStore,
            IStoreAvatar avatarStore,
            IOfflineFileStore offlineFilestore
        )
        {
            _recentFileStore = recentFileStore;
            _credentialsManager = credentialsManager;
            _userSettingStore = userSettingStore;
            _metaDataStore = metaDataStore;
            _downloadQueue = downloadQueue;
            _contentManager = contentManager;
            _localEventStore = localEventStore;
            _fileSystemEventStore = fileSystemEventStore;
            _avatarStore = avatarStore;
            _offlineFilestore = offlineFilestore;
        }

        /// <summary>
        /// Calls each store one after another with no error handling, so if any call throws, the
        /// stores after it keep their data. Virtual, so a subclass can change or extend what gets
        /// wiped.
        /// </summary>
        public virtual void CleanAllData()
        {
            _recentFileStore.FlushAll();
            _offlineFilestore.FlushAll();
            _credentialsManager.RemoveCredentials();
            _userSettingStore.Clear();
            _metaDataStore.FlushMetadata();
            _avatarStore.Clear();
            _downloadQueue.Clear();
            _contentManager.Purge();
            _localEventStore.FlushAllData();
            _fileSystemEventStore.DeleteAll();
        }
    }
}
