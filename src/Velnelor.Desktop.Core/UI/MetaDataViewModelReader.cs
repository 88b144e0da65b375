/*
 * Builds the document and user view models the desktop UI shows by reading the newest stored
 * version of each document from the metadata store, then layering on local state from the
 * recent-file, offline-file, deleted-document, avatar and traffic stores. The public document
 * readers run the same latest-version SQL query and differ only in its filter: one link, the
 * recent links, the offline links, or none. The rows that come back then go through largely the
 * same enrichment. Avatar file paths become local-protocol URLs, a space-separated StatusClass is
 * assembled, and the traffic direction and a missing extension are filled in. The class keeps no
 * state besides the injected stores, so each call re-reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Core.ViewModels;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.UI
{
    /// <summary>
    /// Every member re-queries the injected stores when called, so results reflect the stores at
    /// call time rather than any earlier read.
    /// </summary>
    public class MetaDataViewModelReader : IMetaDataViewModelReader
    {
        /// <summary>
        /// Holds the VelnelorDocumentToStore rows; queried with raw SQL whose column aliases are
        /// mapped onto DocumentViewModel properties.
        /// </summary>
        private readonly IMetaDataStoreReader _metaDataStore;
        /// <summary>
        /// Supplies the recently opened entries that set the recent token, RecentlyOpenedDate and
        /// RecentDeleteLink.
        /// </summary>
        private readonly IRecentFileStore _recentFileStore;
        /// <summary>
        /// Supplies the documents kept offline; GetBookmarks uses this list as its document filter.
        /// </summary>
        private readonly IOfflineFileStore _offlineFileStore;
        private readonly IUserSettingStore _userSettingStore;
        /// <summary>
        /// Queried with raw SQL against AvatarDataToStore to map user self links to locally stored
        /// avatar files.
        /// </summary>
        private readonly IStoreAvatar _avatarStore;
        /// <summary>
        /// Lists the documents currently being downloaded or uploaded; used only to set
        /// TrafficDirectionText.
        /// </summary>
        private readonly ITrafficCounter _trafficCounter;
        /// <summary>
        /// Consulted per document by GetDocument and GetRecents to add the deletedOnServer token.
        /// </summary>
        private readonly IDeletedDocumentStore _deletedDocumentStore;
        private readonly Microsoft.Extensions.Logging.ILogger _log;

        /// <summary>
        /// Only stores its dependencies; no store is read until a member is called.
        /// </summary>
        public MetaDataViewModelReader(IMetaDataStoreReader metaDataStore, IRecentFileStore recentFileStore, IOfflineFileStore offlineFileStore, IUserSettingStore userSettingStore, IStoreAvatar avatarStore, ITrafficCounter counter, IDeletedDocumentStore deletedDocumentStore, IVelnelorDesktopLogger logger)
        {
            _metaDataStore = metaDataStore;
            _recentFileStore = recentFileStore;
            _offlineFileStore = offlineFileStore;
            _userSettingStore = userSettingStore;
            _avatarStore = avatarStore;
            _trafficCounter = counter;
            _deletedDocumentStore = deletedDocumentStore;
            _log = logger.GetLog<MetaDataViewModelReader>();
        }

        /// <summary>
        /// Runs AllDocuments anew on every get and wraps the result in a DocumentsViewModel.
        /// </summary>
        public DocumentsViewModel AllDocumentsModel
        {
            get
            {
                var documentViewModels = this.AllDocuments();
                // AllDocuments returns null both for an empty table and for missing user settings,
                // so either case yields null here rather than an empty Documents array.
                if (documentViewModels == null || !documentViewModels.Any())
                {
                    return null;
                }
                var allDocumentsLink = new DocumentsViewModel
                {
                    Documents = documentViewModels.ToArray()
                };
                return allDocumentsLink;
            }
        }

        /// <summary>
        /// Builds the signed-in user's view model by merging the stored user settings with the
        /// cached avatar row for that user.
        /// </summary>
        public UserViewModel UserModel
        {
            get
            {
                var currentUser = this._userSettingStore.Get();
                // Without a SelfLink there is nothing to match avatars on, so the user is treated
                // as absent.
                if (currentUser == null ||
                    currentUser.SelfLink == null)
                {
                    return null;
                }
                var avatars = this.GetAvatarsFromStore();
                // Matches on the absolute URI string; SingleOrDefault throws if the avatar table
                // holds more than one row for this link.
                var user = avatars.SingleOrDefault(u => u.UserSelfLink == currentUser.SelfLink.AbsoluteUri);
                if (user == null)
                {
                    // With no cached avatar row, a bare model is started so the settings-based
                    // fields below still get filled.
                    user = new UserViewModel
                    {
                        UserSelfLink = currentUser.SelfLink.AbsoluteUri
                    };
                }
                // The stored avatar row's link takes priority; the settings link is used only when
                // the row has none.
                if (string.IsNullOrEmpty(user.AvatarSelfLink) && currentUser.AvatarLink != null)
                {
                    user.AvatarSelfLink = currentUser.AvatarLink.AbsoluteUri;
                }

                if (!string.IsNullOrEmpty(user.AvatarFilePath))
                {
                    // Turns the local file path into a URL on the app's local file protocol;
                    // EscapeDataString encodes the whole path, so C:\a b.png becomes
                    // C%3A%5Ca%20b.png after the protocol prefix.
                    user.AvatarFilePath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(user.AvatarFilePath);
                }
                user.DisplayName = currentUser.DisplayName;
                // Offline mode counts as active whenever the settings carry an OfflineLink.
                user.IsOfflineActive = currentUser.OfflineLink != null;
                return user;
            }
        }

        /// <summary>
        /// Loads one document's latest stored version and enriches it with local state. It returns
        /// null when the link has no stored rows or when no user settings exist.
        /// </summary>
        public DocumentViewModel GetDocument(Uri selfLink)
        {
            // selfLink must not be null, because AbsoluteUri is read here before any query runs.
            this._log.TraceFormat("GetDocument {0}", selfLink.AbsoluteUri);

            // The inner select picks the highest Version per SelfLink and the join brings back
            // that full row, so with versions 1, 2 and 3 stored for a link only version 3 is
            // returned. The link is embedded as a quoted literal with each single quote doubled,
            // and the aliases must match DocumentViewModel property names.
            var documents = this._metaDataStore.Query<DocumentViewModel>(@"
select   hdts.SelfLink As SelfUri
        ,hdts.ContentFileName
        ,hdts.Title
        ,hdts.Version
        ,hdts.WorkspaceTitle As Workspace
        ,hdts.DateLastUpdatedInVelnelorUtc As LastUpdatedDate
        ,hdts.WebLink
        ,(length(hdts.LockedLink) > 0) As IsLocked
        ,hdts.LockOwnerName
        ,hdts.LockOwnerSelfLink
        ,hdts.LockOwnerAvatarLink
        ,hdts.UnlockLink
        ,hdts.Size As SizeBytes
        ,hdts.UpdatedByDisplayName As Author
        ,hdts.UpdatedByAvatarLink As LastUpdatedAvatarLink
        ,hdts.UpdatedBySelfLink As LastUpdatedLink
        ,hdts.OwnerDisplayName As Owner
        ,hdts.OwnerAvatarLink
        ,hdts.OwnerLink
        ,(length(hdts.CreateVersionLink) < 1) As IsReadOnly
        ,hdts.LockedLink
        ,hdts.LockCreateLink
        ,hdts.ContentType
        ,(length(hdts.OfflineLink) > 0) As CanBeOffline
        ,hdts.Extension
        ,(length(hdts.ContentLink) < 1) As IsViewerOnlineOnly
  from
        (
            select  max(h.Version) As Version ,h.SelfLink
              from  VelnelorDocumentToStore as h
              group by SelfLink
        ) hv
  join  VelnelorDocumentToStore as hdts on hdts.SelfLink = hv.SelfLink and hdts.Version = hv.Version
  where hdts.SelfLink = '" + selfLink.AbsoluteUri.Replace("'", "''") + "'");
            this._log.Trace("query done");
            // If several rows share the highest version, only the first one the query yields is
            // used.
            var document = documents.FirstOrDefault();

            if (document == null)
            {
                return null;
            }

            // These local lookups use the caller's Uri directly; the traffic checks below compare
            // Uri objects rather than the AbsoluteUri strings used by the list readers.
            var offlineDocument = this._offlineFileStore.Get(selfLink);
            var recentDocument = this._recentFileStore.Get(selfLink);
            var currentUser = this._userSettingStore.Get();
            var isDownloading = _trafficCounter.DownloadingDocuments.Any(d => d.SelfLink == selfLink);
            var isUploading = _trafficCounter.UploadingDocuments.Any(d => d.SelfLink == selfLink);

            // This check comes after the lookups above, so a found document still yields null when
            // no user settings are stored.
            if (currentUser == null)
            {
                return null;
            }
            // The avatar table is read once and searched in memory for the owner, the last updater
            // and the lock owner.
            var avatars = this.GetAvatarsFromStore();
            // OwnerLink is compared as a string to UserSelfLink; with no match OwnerAvatarPath
            // stays unset.
            var avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.OwnerLink);

            if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
            {
                document.OwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
            }
            avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LastUpdatedLink);
            if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
            {
                document.LastUpdatedAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
            }

            // StatusClass is built as space-separated tokens in a fixed order: lock, offline,
            // recent, previewOnly, deletedOnServer. It is reset first so later appends never start
            // from a value mapped by the query.
            document.StatusClass = string.Empty;
            if (document.IsLocked)
            {
                // Assigned rather than appended because lock is always the first token.
                document.StatusClass = "lock";
                // The lock owner's avatar is resolved only for locked documents.
                avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LockOwnerSelfLink);
                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.LockOwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }
            }
            if (offlineDocument != null)
            {
                document.StatusClass += " offline";
                document.IsOffline = true;
            }

            if (recentDocument != null)
            {
                document.StatusClass += " recent";
                // Stored as a Unix timestamp taken from the UTC open time; this value drives the
                // age bucket and the sort order in the list readers.
                document.RecentlyOpenedDate = recentDocument.OpenedAt.ToUnixTimeStampFromUtc();
                document.IsRecent = true;

                if (recentDocument.DeleteLink != null)
                {
                    // The delete link is passed on as a string only when the recent entry has one;
                    // otherwise RecentDeleteLink keeps its mapped value.
                    document.RecentDeleteLink = recentDocument.DeleteLink.ToString();
                }
            }

            // if latest version of the file cannot be previewed anymore
            if (document.IsViewerOnlineOnly)
            {
                document.StatusClass += " previewOnly";
            }
            // Asks the deleted-document store for this one link on every call.
            if (this._deletedDocumentStore.IsDeletedOnServer(selfLink))
            {
                document.StatusClass += " deletedOnServer";
                document.IsDeletedOnServer = true;
            }
            // Removes the leading space left when the first token was appended, so an unlocked
            // offline recent document goes from " offline recent" to "offline recent".
            document.StatusClass = document.StatusClass.TrimStart();

            // Upload is checked second, so a document that appears in both traffic lists shows the
            // upload text.
            if (isDownloading)
            {
                document.TrafficDirectionText = TrafficDirection.Download.ToStringUI();
            }
            if (isUploading)
            {
                document.TrafficDirectionText = TrafficDirection.Upload.ToStringUI();
            }

            // Falls back to the file name's extension when the row has none: report.docx gives
            // .docx, which is trimmed to docx, and a name without a dot gives an empty string.
            if (string.IsNullOrWhiteSpace(document.Extension) && !string.IsNullOrWhiteSpace(document.ContentFileName))
            {
                document.Extension = Path.GetExtension(document.ContentFileName).Trim('.');
            }
            // Computed last because it reads the RecentlyOpenedDate set above.
            document.Age = this.GetDocumentAge(document);
            
            return document;
        }

        /// <summary>
        /// Loads the latest stored versions of the recently opened documents, enriches them and
        /// returns them newest-opened first. It returns null when no rows match or when no user
        /// settings exist.
        /// </summary>
        public IEnumerable<DocumentViewModel> GetRecents()
        {
            this._log.Trace("pre query");

            // Materialised once because it is used both for the IN list and for the per-document
            // recent lookup below.
            var recents = this._recentFileStore.GetRecentFiles().ToList();
            var sb = new StringBuilder();

            foreach (var recent in recents)
            {
                // Builds a comma-separated list of quoted links with single quotes doubled; for
                // links A and B this yields 'A','B', and the trailing comma is trimmed when the
                // SQL is assembled.
                sb.AppendFormat("'{0}',", Convert.ToString(recent.SelfLink).Replace("'", "''"));
            }

            // Same latest-version query as GetDocument, filtered to the recent links.
            var documents = this._metaDataStore.Query<DocumentViewModel>(@"
                    select   hdts.SelfLink As SelfUri
                            ,hdts.ContentFileName
                            ,hdts.Title
                            ,hdts.Version
                            ,hdts.WorkspaceTitle As Workspace
                            ,hdts.DateLastUpdatedInVelnelorUtc As LastUpdatedDate
                            ,hdts.WebLink
                            ,(length(hdts.LockedLink) > 0) As IsLocked
                            ,hdts.LockOwnerName
                            ,hdts.LockOwnerSelfLink
                            ,hdts.LockOwnerAvatarLink
                            ,hdts.UnlockLink
                            ,hdts.Size As SizeBytes
                            ,hdts.UpdatedByDisplayName As Author
                            ,hdts.UpdatedByAvatarLink As LastUpdatedAvatarLink
                            ,hdts.UpdatedBySelfLink As LastUpdatedLink
                            ,hdts.OwnerDisplayName As Owner
                            ,hdts.OwnerAvatarLink
                            ,hdts.OwnerLink
                            ,(length(hdts.CreateVersionLink) < 1) As IsReadOnly
                            ,hdts.LockedLink
                            ,hdts.LockCreateLink
                            ,hdts.ContentType
                            ,(length(hdts.OfflineLink) > 0) As CanBeOffline
                            ,hdts.Extension
                            ,(length(hdts.ContentLink) < 1) As IsViewerOnlineOnly
                      from
                            (
                                select  max(h.Version) As Version ,h.SelfLink
                                  from  VelnelorDocumentToStore as h
                                  group by SelfLink
                            ) hv
                      join  VelnelorDocumentToStore as hdts on hdts.SelfLink = hv.SelfLink and hdts.Version = hv.Version
                        where hdts.SelfLink in (" + sb.ToString().TrimEnd(',') + ")").ToList();
            this._log.Trace("query done");
            // An empty result returns before the user, traffic and avatar stores are read.
            if (!documents.Any())
            {
                return null;
            }

            var currentUser = this._userSettingStore.Get();
            // The traffic lists are snapshotted once so every document in the loop is checked
            // against the same state.
            var downloadingDocuments = this._trafficCounter.DownloadingDocuments.ToList();
            var uploadingDocuments = this._trafficCounter.UploadingDocuments.ToList();

            if (currentUser == null)
            {
                return null;
            }
            var avatars = this.GetAvatarsFromStore();
            foreach (var document in documents)
            {
                // Offline state is looked up per document by building a Uri from the stored
                // SelfUri string; a SelfUri that is not an absolute URI makes the Uri constructor
                // throw.
                var offlineDocument = this._offlineFileStore.Get(new Uri(document.SelfUri));
                var avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.OwnerLink);

                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.OwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }

                avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LastUpdatedLink);

                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.LastUpdatedAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }

                document.StatusClass = string.Empty;
                if (document.IsLocked)
                {
                    document.StatusClass = "lock";
                    avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LockOwnerSelfLink);
                    if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                    {
                        document.LockOwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                    }
                }
                if (offlineDocument != null)
                {
                    document.StatusClass += " offline";
                    document.IsOffline = true;
                }
                // Matches recent entries by comparing AbsoluteUri with the stored SelfUri string,
                // so both must be in the same absolute form.
                var recentDocument = recents.FirstOrDefault(rf => rf.SelfLink.AbsoluteUri == document.SelfUri);
                if (recentDocument != null)
                {
                    document.StatusClass += " recent";
                    document.RecentlyOpenedDate = recentDocument.OpenedAt.ToUnixTimeStampFromUtc();
                    document.IsRecent = true;

                    if (recentDocument.DeleteLink != null)
                    {
                        document.RecentDeleteLink = recentDocument.DeleteLink.ToString();
                    }
                }

                // if latest version of the file cannot be previewed anymore
                if (document.IsViewerOnlineOnly)
                {
                    document.StatusClass += " previewOnly";
                }
                // The deleted-on-server check needs a Uri, so one is built again from SelfUri.
                var docLink = new Uri(document.SelfUri);
                if (this._deletedDocumentStore.IsDeletedOnServer(docLink))
                {
                    document.StatusClass += " deletedOnServer";
                    document.IsDeletedOnServer = true;
                }
                document.StatusClass = document.StatusClass.TrimStart();

                // Same precedence as in GetDocument: a later upload match overwrites the download
                // text.
                if (downloadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Download.ToStringUI();
                }
                if (uploadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Upload.ToStringUI();
                }
                if (string.IsNullOrWhiteSpace(document.Extension) && !string.IsNullOrWhiteSpace(document.ContentFileName))
                {
                    document.Extension = Path.GetExtension(document.ContentFileName).Trim('.');
                }
                document.Age = this.GetDocumentAge(document);
            }

            this._log.Trace("loop of docs done");

            // The sort is deferred and runs when the caller enumerates the result, over the
            // already enriched list.
            return documents.OrderByDescending(w => w.RecentlyOpenedDate);
        }

        /// <summary>
        /// Reads all cached avatar rows into a list so callers can search it repeatedly without
        /// re-querying; duplicate UserSelfLink values would make the SingleOrDefault lookups throw.
        /// </summary>
        private IList<UserViewModel> GetAvatarsFromStore()
        {
            var avatars = _avatarStore.Query<UserViewModel>("SELECT AvatarSelfLink,        UserSelfLink,        AvatarFilePath,        LastModifiedDate   FROM AvatarDataToStore ");

            return avatars.ToList();
        }

        /// <summary>
        /// Backs AllDocumentsModel. It loads the latest version of every stored document, enriches
        /// each one from bulk-loaded local lists and sorts them most recently opened first, then by
        /// title.
        /// </summary>
        private IEnumerable<DocumentViewModel> AllDocuments()
        {
            this._log.Trace("pre query");

            // Unfiltered form of the latest-version query, giving one row per SelfLink unless
            // versions tie.
            var documents = this._metaDataStore.Query<DocumentViewModel>(@"
select   hdts.SelfLink As SelfUri
        ,hdts.ContentFileName
        ,hdts.Title
        ,hdts.Version
        ,hdts.WorkspaceTitle As Workspace
        ,hdts.DateLastUpdatedInVelnelorUtc As LastUpdatedDate
        ,hdts.WebLink
        ,(length(hdts.LockedLink) > 0) As IsLocked
        ,hdts.LockOwnerName
        ,hdts.LockOwnerSelfLink
        ,hdts.LockOwnerAvatarLink
        ,hdts.UnlockLink
        ,hdts.Size As SizeBytes
        ,hdts.UpdatedByDisplayName As Author
        ,hdts.UpdatedByAvatarLink As LastUpdatedAvatarLink
        ,hdts.UpdatedBySelfLink As LastUpdatedLink
        ,hdts.OwnerDisplayName As Owner
        ,hdts.OwnerAvatarLink
        ,hdts.OwnerLink
        ,(length(hdts.CreateVersionLink) < 1) As IsReadOnly
        ,hdts.LockedLink
        ,hdts.LockCreateLink
        ,hdts.ContentType
        ,(length(hdts.OfflineLink) > 0) As CanBeOffline
        ,hdts.Extension
        ,(length(hdts.ContentLink) < 1) As IsViewerOnlineOnly
  from
        (
            select  max(h.Version) As Version ,h.SelfLink
              from  VelnelorDocumentToStore as h
              group by SelfLink
        ) hv
  join  VelnelorDocumentToStore as hdts on hdts.SelfLink = hv.SelfLink and hdts.Version = hv.Version").ToList();
            this._log.Trace("query done");
            if (!documents.Any())
            {
                return null;
            }

            // Offline and recent files are loaded in full once and searched in memory per document
            // instead of being queried per document.
            var offlineFiles = this._offlineFileStore.GetOfflineFiles().ToList();
            var recentDocuments = this._recentFileStore.GetRecentFiles().ToList();
            var currentUser = this._userSettingStore.Get();
            var downloadingDocuments = this._trafficCounter.DownloadingDocuments.ToList();
            var uploadingDocuments = this._trafficCounter.UploadingDocuments.ToList();

            if (currentUser == null)
            {
                return null;
            }
            var avatars = this.GetAvatarsFromStore();
            foreach (var document in documents)
            {
                var avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.OwnerLink);
                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.OwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }
                avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LastUpdatedLink);
                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.LastUpdatedAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }
                document.StatusClass = string.Empty;                
                if (document.IsLocked)
                {
                    document.StatusClass = "lock";
                    avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LockOwnerSelfLink);
                    if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                    {
                        document.LockOwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                    }
                }
                // Matches on the offline entry's DocumentSelfLink as an absolute URI string.
                if (offlineFiles.Any(of => of.DocumentSelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.StatusClass += " offline";
                    document.IsOffline = true;
                }
                var recentDocument = recentDocuments.FirstOrDefault(rf => rf.SelfLink.AbsoluteUri == document.SelfUri);
                if (recentDocument != null)
                {
                    document.StatusClass += " recent";
                    document.RecentlyOpenedDate = recentDocument.OpenedAt.ToUnixTimeStampFromUtc();
                    document.IsRecent = true;

                    if (recentDocument.DeleteLink != null)
                    {
                        document.RecentDeleteLink = recentDocument.DeleteLink.ToString();
                    }
                }

                // if latest version of the file cannot be previewed anymore
                if (document.IsViewerOnlineOnly)
                {
                    document.StatusClass += " previewOnly";
                }

                document.StatusClass = document.StatusClass.TrimStart();

                if (downloadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Download.ToStringUI();
                }
                if (uploadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Upload.ToStringUI();
                }
                if (string.IsNullOrWhiteSpace(document.Extension) && !string.IsNullOrWhiteSpace(document.ContentFileName))
                {
                    document.Extension = Path.GetExtension(document.ContentFileName).Trim('.');
                }
            }

            this._log.Trace("loop of docs done");

            // Documents with equal RecentlyOpenedDate, such as those never given one in the loop,
            // fall back to title order.
            return documents.OrderByDescending(f => f.RecentlyOpenedDate)
                            .ThenBy(f => f.Title);
        }

        /// <summary>
        /// Returns the documents kept offline, enriched like the other readers and sorted by title.
        /// It returns null when nothing is offline, when no rows match or when no user settings
        /// exist.
        /// </summary>
        public IEnumerable<DocumentViewModel> GetBookmarks()
        {
            this._log.LogDebug("GetBookmarks: Starting");

            var offlineFiles = this._offlineFileStore.GetOfflineFiles().ToList();
            
            this._log.LogDebug("GetBookmarks: Found {0} offline files in store", offlineFiles.Count);
            
            // Returning here also keeps the IN list below from being empty.
            if (offlineFiles.Count == 0)
            {
                this._log.LogDebug("GetBookmarks: No offline files in local store - returning null");
                return null;
            }

            var sb = new StringBuilder();
            foreach (var offlineFile in offlineFiles)
            {
                this._log.LogDebug("GetBookmarks: Offline file - {0}", offlineFile.DocumentSelfLink);
                // Builds the same quoted, quote-doubled list as in GetRecents, this time from the
                // offline links.
                sb.AppendFormat("'{0}',", Convert.ToString(offlineFile.DocumentSelfLink).Replace("'", "''"));
            }

            var documents = this._metaDataStore.Query<DocumentViewModel>(@"
                    select   hdts.SelfLink As SelfUri
                            ,hdts.ContentFileName
                            ,hdts.Title
                            ,hdts.Version
                            ,hdts.WorkspaceTitle As Workspace
                            ,hdts.DateLastUpdatedInVelnelorUtc As LastUpdatedDate
                            ,hdts.WebLink
                            ,(length(hdts.LockedLink) > 0) As IsLocked
                            ,hdts.LockOwnerName
                            ,hdts.LockOwnerSelfLink
                            ,hdts.LockOwnerAvatarLink
                            ,hdts.UnlockLink
                            ,hdts.Size As SizeBytes
                            ,hdts.UpdatedByDisplayName As Author
                            ,hdts.UpdatedByAvatarLink As LastUpdatedAvatarLink
                            ,hdts.UpdatedBySelfLink As LastUpdatedLink
                            ,hdts.OwnerDisplayName As Owner
                            ,hdts.OwnerAvatarLink
                            ,hdts.OwnerLink
                            ,(length(hdts.CreateVersionLink) < 1) As IsReadOnly
                            ,hdts.LockedLink
                            ,hdts.LockCreateLink
                            ,hdts.ContentType
                            ,(length(hdts.OfflineLink) > 0) As CanBeOffline
                            ,hdts.Extension
                            ,(length(hdts.ContentLink) < 1) As IsViewerOnlineOnly
                      from
                            (
                                select  max(h.Version) As Version ,h.SelfLink
                                  from  VelnelorDocumentToStore as h
                                  group by SelfLink
                            ) hv
                      join  VelnelorDocumentToStore as hdts on hdts.SelfLink = hv.SelfLink and hdts.Version = hv.Version
                        where hdts.SelfLink in (" + sb.ToString().TrimEnd(',') + ")").ToList();
            this._log.Trace("query done");
            if (!documents.Any())
            {
                return null;
            }

            var recentDocuments = this._recentFileStore.GetRecentFiles().ToList();
            var currentUser = this._userSettingStore.Get();
            var downloadingDocuments = this._trafficCounter.DownloadingDocuments.ToList();
            var uploadingDocuments = this._trafficCounter.UploadingDocuments.ToList();

            if (currentUser == null)
            {
                return null;
            }
            var avatars = this.GetAvatarsFromStore();
            foreach (var document in documents)
            {
                var avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.OwnerLink);
                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.OwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }
                avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LastUpdatedLink);
                if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                {
                    document.LastUpdatedAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                }
                document.StatusClass = string.Empty;
                if (document.IsLocked)
                {
                    document.StatusClass = "lock";
                    avatar = avatars.SingleOrDefault(u => u.UserSelfLink == document.LockOwnerSelfLink);
                    if (avatar != null && !string.IsNullOrEmpty(avatar.AvatarFilePath))
                    {
                        document.LockOwnerAvatarPath = UIFacade.LocalFileProtocol + "://" + Uri.EscapeDataString(avatar.AvatarFilePath);
                    }
                }
                // Every document here came from the offline list, so the offline token and flag
                // are set without a lookup.
                document.StatusClass += " offline";
                document.IsOffline = true;
                var recentDocument = recentDocuments.FirstOrDefault(rf => rf.SelfLink.AbsoluteUri == document.SelfUri);
                if (recentDocument != null)
                {
                    document.StatusClass += " recent";
                    document.RecentlyOpenedDate = recentDocument.OpenedAt.ToUnixTimeStampFromUtc();
                    document.IsRecent = true;

                    if (recentDocument.DeleteLink != null)
                    {
                        document.RecentDeleteLink = recentDocument.DeleteLink.ToString();
                    }
                }

                // if latest version of the file cannot be previewed anymore
                if (document.IsViewerOnlineOnly)
                {
                    document.StatusClass += " previewOnly";
                }

                document.StatusClass = document.StatusClass.TrimStart();

                if (downloadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Download.ToStringUI();
                }
                if (uploadingDocuments.Any(d => d.SelfLink.AbsoluteUri == document.SelfUri))
                {
                    document.TrafficDirectionText = TrafficDirection.Upload.ToStringUI();
                }
                if (string.IsNullOrWhiteSpace(document.Extension) && !string.IsNullOrWhiteSpace(document.ContentFileName))
                {
                    document.Extension = Path.GetExtension(document.ContentFileName).Trim('.');
                }
                document.Age = this.GetDocumentAge(document);
            }

            this._log.Trace("loop of docs done");

            // Titles are ordered with SemiNumericComparer rather than the default string
            // comparison, and the sort is deferred until the result is enumerated.
            return documents.OrderBy(w => w.Title, new SemiNumericComparer());
        }

        #region Support methods

        /// <summary>
        /// Buckets a document by how many days ago it was last opened, using AgeInDays on its Unix
        /// timestamp. A result of 0 gives Today, 1 gives Yesterday, values in the 2 to 7 range as
        /// Between defines it give Last 7 days, and anything else gives Earlier.
        /// </summary>
        private string GetDocumentAge(DocumentViewModel document)
        {
            var documentTime = document.RecentlyOpenedDate.AgeInDays();

            if (documentTime == 0)
            {
                return "Today";
            }
            if (documentTime == 1)
            {
                return "Yesterday";
            }
            if (documentTime.Between(2, 7))
            {
                return "Last 7 days";
            }
            return "Earlier";
        }

        #endregion
    }
}
