/*
 * Keeps two SQLite tables in one metadata file: one row set per local copy of a document (desktop
 * rows, matched by file path or by self link, version and read-only flag) and one per remote
 * document (matched by self link). Readers map stored rows to model objects through
 * DocumentMapper. Writers open a writable connection, and most of them then publish a UISaveEvent
 * on the message hub so listeners can refresh. The flush methods purge desktop rows first and then
 * delete remote rows that no longer have a matching desktop row. The constructor must finish
 * first, because it creates the folder and both tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
using Document = Velnelor.Desktop.Common.Model.Document;
using IFileSystemWrapper = Velnelor.Desktop.Common.Abstractions.Common.IFileSystemWrapper;

namespace Velnelor.Desktop.Data
{
    public class MetaDataStore : SqlLiteStoreBase<DesktopDocumentToStore>, IMetaDataStore, IMetaDataStoreReader
    {
        /// <summary>
        /// Used only by SendUpdatePulse to publish UISaveEvent notifications after writes.
        /// </summary>
        private readonly IMessageHub _tinyMessengerHub;
        internal const string FileName = "metadata.dat";
        private readonly ILogger _logger;
        /// <summary>
        /// The database path is the configured metadata folder plus FileName. The folder is created
        /// before either CreateTable call, because those calls open a writable connection on a file
        /// inside it. CreateTable is called on every construction, so an existing database keeps
        /// its tables.
        /// </summary>
        public MetaDataStore(IVelnelorDesktopLogger logger, IConfiguration configuration, IFileSystemWrapper fileSystemWrapper, IMessageHub tinyMessengerHub) : base(Path.Combine(configuration.FileMetadataFolderPath, FileName))
        {
            this._tinyMessengerHub = tinyMessengerHub;
            this._logger = logger.GetLog<MetaDataStore>();
            fileSystemWrapper.CreateFolderIfNotExists(configuration.FileMetadataFolderPath);
            this.ActionRunWithinWritableConnection(db => { db.CreateTable<DesktopDocumentToStore>(); });
            this.ActionRunWithinWritableConnection(db => { db.CreateTable<VelnelorDocumentToStore>(); });
        }

        public bool IsMetadataStoreEmpty()
        {
            // The inherited Any checks the desktop table. The remote table is queried only when
            // that table is empty, so the result is true only when both tables have no rows.
            if (Any())
            {
                return false;
            }

            return RunWithinReadOnlyConnection(c => !c.Table<VelnelorDocumentToStore>().Any());
        }

        /// <summary>
        /// The remote half of the tuple is looked up by the desktop file's self link and version.
        /// When no desktop row has this path, Document is left null without a second query.
        /// </summary>
        public DocumentMetadataTuple GetTupleFor(string documentUri)
        {
            this._logger.LogDebug("Fetch tuple for " + documentUri);
            var desktopFile = GetDesktopFileFor(documentUri);
            var tuple = new DocumentMetadataTuple();
            tuple.DesktopFile = desktopFile;
            tuple.Document = desktopFile == null ? null : this.GetVelnelorDocumentFor(desktopFile);
            this._logger.LogDebug("Fetched tuple for " + documentUri);
            return tuple;
        }

        public Document GetVelnelorDocumentFor(Uri selfLink)
        {
            this._logger.LogDebug("Fetch HD for " + selfLink);
               Document doc = RunWithinReadOnlyConnection(c =>
               {
                   // Version is not part of the match, so this returns whichever matching row the
                   // table enumerates last.
                   var hdoc = c.Table<VelnelorDocumentToStore>().LastOrDefault(hd => hd.SelfLink == selfLink.AbsoluteUri);
                if (hdoc == null) return null;
                   return DocumentMapper.Map(hdoc);
               });
               this._logger.LogDebug("Fetched HD for " + selfLink);
               return doc;
        }

        public DesktopFile GetDesktopFileFor(string filePath)
        {
            this._logger.LogDebug("Fetch DD for " + filePath);
            var dDoc = RunWithinReadOnlyConnection(c =>
            {
                // SingleOrDefault throws InvalidOperationException if two desktop rows share this
                // path. It returns null when there is none.
                var ddoc = c.Table<DesktopDocumentToStore>().SingleOrDefault(dd => dd.FilePath == filePath);
                return ddoc;
            });
            // On a miss the method returns without writing the "Fetched" debug line.
            if (dDoc == null)
            {
                return null;
            }
            this._logger.LogDebug("Fetched DD for " + filePath);
            return DocumentMapper.Map(dDoc);
        }

        /// <summary>
        /// Evaluation is deferred, so each enumeration runs one query per URI. URIs with no desktop
        /// row are skipped rather than yielding null.
        /// </summary>
        public IEnumerable<string> GetFilePathsForUris(IEnumerable<Uri> uris)
        {
            return uris.Select(GetLatestDesktopFileFor)
                .Where(latestDesktopDocument => latestDesktopDocument != null)
                .Select(d => d.FilePath);
        }

        public DesktopFile GetLatestDesktopFileFor(Uri selfLink)
        {

            var selfLinkString = selfLink.ToString();
            this._logger.LogDebug("Fetch DD for " + selfLinkString);
            var desktopDocument = RunWithinReadOnlyConnection(c =>
            {
                // Picks the highest Version and breaks ties by the highest Id. For example, rows
                // (v2,id5), (v3,id4) and (v3,id7) give the v3 row with id7.
                var ddoc = c
                    .Table<DesktopDocumentToStore>()
                    .Where(d => d.SelfLink == selfLinkString)
                    .OrderBy(d => d.Version)
                    .ThenBy(d => d.Id)
                    .LastOrDefault();
                return ddoc;
            });
            if (desktopDocument == null)
            {
                return null;
            }
            this._logger.LogDebug("Fetched DD for " + selfLink);
            return DocumentMapper.Map(desktopDocument);
        }

        public DesktopFile GetLatestDesktopFileFor(Uri selfLink, bool readOnlyMode)
        {
            this._logger.LogDebug("Fetch DD for " + selfLink + " mode " + readOnlyMode);
            var desktopDocument = RunWithinReadOnlyConnection(c =>
            {
                // There is no ordering here, so among the rows with this link and read-only flag,
                // the one enumerated last is returned.
                var ddoc = c
                    .Table<DesktopDocumentToStore>()
                    .LastOrDefault(d => d.SelfLink == selfLink.ToString() && d.LastModeOfOpenWasReadOnly == readOnlyMode);
                return ddoc;
            });
            if (desktopDocument == null)
            {
                return null;
            }
            this._logger.LogDebug("Fetched DD for " + selfLink);
            return DocumentMapper.Map(desktopDocument);
        }

        public IEnumerable<DesktopFile> GetDesktopFilesFor(Uri selfLink)
        {
            this._logger.LogDebug("Fetch all DD for " + selfLink);
            var s = selfLink.AbsoluteUri;

            // ToList runs inside the delegate, so the query executes before
            // RunWithinReadOnlyConnection returns. Mapping happens afterwards on the in-memory
            // rows.
            return RunWithinReadOnlyConnection(c => c.Table<DesktopDocumentToStore>().Where(d => d.SelfLink == s).ToList())
                .Select(d => DocumentMapper.Map(d))
                .ToList();
        }

        /// <summary>
        /// Runs caller-supplied SQL with positional parameters and returns a fully materialised
        /// list.
        /// </summary>
        public IEnumerable<T> Query<T>(string queryString, params object[] args) where T : new()
        {
            try
            {
                return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args).ToList());
            }
            catch (SQLiteException x)
            {
                this._logger.LogWarning("TIMEOUT on sqllite, retry ONCE");
                VelnelorDesktopLogger.LogException(_logger, x, true);
                // After a SQLiteException the query waits 50 ms and is tried exactly once more. A
                // second failure propagates to the caller.
                Thread.Sleep(50);
                return RunWithinReadOnlyConnection(c => c.Query<T>(queryString, args).ToList());
            }
        }

        /// <summary>
        /// Upserts the remote document row for document.SelfLink inside one writable connection. It
        /// returns the stored row mapped back to a Document. With updatePulse false, no UISaveEvent
        /// is published.
        /// </summary>
        public Document SaveOrUpdate(Document document, Boolean updatePulse = true)
        {
            this._logger.LogDebug("Saving metadata for document " + document.SelfLink + ":" + document.Title);
            var velnelorDocumentToStore = DocumentMapper.MapToStore(document);
            VelnelorDocumentToStore existingDocument = null;

            ActionRunWithinWritableConnection(c =>
            {
                try
                {
                    // SingleOrDefault throws InvalidOperationException when more than one row has
                    // this self link, and the catch below handles that case.
                    existingDocument = c
                        .Table<VelnelorDocumentToStore>()
                        .SingleOrDefault(hd => hd.SelfLink == document.SelfLink.ToNullableString());
                }
                catch (InvalidOperationException)
                {
                    // This can only occur if there is a bug in the SQLite plugin preventing proper primary key constraints, likely in a v4.2 installation.
                    // It does not seem necessary to use a migration to support users with multiple versions of the same document in this table where they still have v4.2.
                    var selfLink = document.SelfLink.ToNullableString();
                    var rowsForDocument = c.Table<VelnelorDocumentToStore>().Where(hd => hd.SelfLink == selfLink).Count();
                    // The duplicate cleanup runs only when a count confirms more than one row.
                    // With zero or one row, the original exception is rethrown unchanged.
                    if (rowsForDocument > 1)
                    {
                        _logger.LogInformation("Found multiple documents in VelnelorDocumentToStore, likely from a v4.2 installation. Cleaning up multiple rows.");
                        var docSelfLinkAsString = document.SelfLink.ToString();
                        // Every row for the link is deleted, and existingDocument is then cleared
                        // so execution falls through to a fresh insert of the new values.
                        foreach (var oldDoc in c.Table<VelnelorDocumentToStore>().Where(hd => hd.SelfLink == docSelfLinkAsString).ToList())
                        {
                            _logger.LogDebug("Deleting VelnelorDocumentToStore ID {0}, self link {1}.", oldDoc.Id, oldDoc.SelfLink);
                            c.Delete<VelnelorDocumentToStore>(oldDoc.Id);
                        }
                        // We don't know which one will be returned next without explicitly writing a SQL query, so we defer the decision of whether to insert a document or not.
                        existingDocument = null;
                    }
                    else
                    {
                        throw;
                    }
                }
                

                // The update copies fields onto the row that was read, which keeps its Id so that
                // Update targets the same primary key. A column added to VelnelorDocumentToStore
                // is persisted on update only if a matching assignment is added to this list.
                if (existingDocument != null)
                {
                    this._logger.LogDebug("UPDATING " + document.SelfLink + ":" + document.Title);
                    existingDocument.Title = velnelorDocumentToStore.Title;
                    existingDocument.ContentLink = velnelorDocumentToStore.ContentLink;
                    existingDocument.UploadLink = velnelorDocumentToStore.UploadLink;
                    existingDocument.ContentType = velnelorDocumentToStore.ContentType;
                    existingDocument.Extension = velnelorDocumentToStore.Extension;
                    existingDocument.CreateVersionLink = velnelorDocumentToStore.CreateVersionLink;
                    existingDocument.LockCreateLink = velnelorDocumentToStore.LockCreateLink;
                    existingDocument.LockedLink = velnelorDocumentToStore.LockedLink;
                    existingDocument.LockOwnerSelfLink = velnelorDocumentToStore.LockOwnerSelfLink;
                    existingDocument.LockOwnerName = velnelorDocumentToStore.LockOwnerName;
                    existingDocument.Size = velnelorDocumentToStore.Size;
                    existingDocument.VersionHistoryLink = velnelorDocumentToStore.VersionHistoryLink;
                    existingDocument.OwnerLink = velnelorDocumentToStore.OwnerLink;
                    existingDocument.WorkspaceLink = velnelorDocumentToStore.WorkspaceLink;
                    existingDocument.ContentFileName = velnelorDocumentToStore.ContentFileName;
                    existingDocument.DateLastUpdatedInVelnelorUtc = velnelorDocumentToStore.DateLastUpdatedInVelnelorUtc;
                    existingDocument.LastModifiedDate = velnelorDocumentToStore.LastModifiedDate;
                    existingDocument.ProcessingStatus = velnelorDocumentToStore.ProcessingStatus;
                    existingDocument.Views = velnelorDocumentToStore.Views;
                    existingDocument.CommentsLink = velnelorDocumentToStore.CommentsLink;
                    existingDocument.PermissionsLink = velnelorDocumentToStore.PermissionsLink;
                    existingDocument.ShareLink = velnelorDocumentToStore.ShareLink;
                    existingDocument.AuditTrailLink = velnelorDocumentToStore.AuditTrailLink;
                    existingDocument.PreviewLink = velnelorDocumentToStore.PreviewLink;
                    existingDocument.ViewedLink = velnelorDocumentToStore.ViewedLink;
                    existingDocument.ParentLink = velnelorDocumentToStore.ParentLink;
                    existingDocument.DeleteLink = velnelorDocumentToStore.DeleteLink;
                    existingDocument.MoveLink = velnelorDocumentToStore.MoveLink;
                    existingDocument.ApprovalsLink = velnelorDocumentToStore.ApprovalsLink;
                    existingDocument.OwnerDisplayName = velnelorDocumentToStore.OwnerDisplayName;
                    existingDocument.OwnerAvatarLink = velnelorDocumentToStore.OwnerAvatarLink;
                    existingDocument.UpdatedBySelfLink = velnelorDocumentToStore.UpdatedBySelfLink;
                    existingDocument.UpdatedByDisplayName = velnelorDocumentToStore.UpdatedByDisplayName;
                    existingDocument.UpdatedByAvatarLink = velnelorDocumentToStore.UpdatedByAvatarLink;
                    existingDocument.Description = velnelorDocumentToStore.Description;
                    existingDocument.CommentCount = velnelorDocumentToStore.CommentCount;
                    existingDocument.ThumbnailsLargeLink = velnelorDocumentToStore.ThumbnailsLargeLink;
                    existingDocument.ThumbnailsMediumLink = velnelorDocumentToStore.ThumbnailsMediumLink;
                    existingDocument.ThumbnailsSmallLink = velnelorDocumentToStore.ThumbnailsSmallLink;
                    existingDocument.DateCreatedInVelnelorUtc = velnelorDocumentToStore.DateCreatedInVelnelorUtc;
                    existingDocument.LockOwnerAvatarLink = velnelorDocumentToStore.LockOwnerAvatarLink;
                    existingDocument.WorkspaceTitle = velnelorDocumentToStore.WorkspaceTitle;
                    existingDocument.ParentTitle = velnelorDocumentToStore.ParentTitle;
                    existingDocument.UnlockLink = velnelorDocumentToStore.UnlockLink;
                    existingDocument.OwnerAvatarLink = velnelorDocumentToStore.OwnerAvatarLink;
                    existingDocument.OfflineLink = velnelorDocumentToStore.OfflineLink;
                    existingDocument.Version = velnelorDocumentToStore.Version;
                    c.Update(existingDocument);
                }
                else
                {
                    this._logger.LogDebug("INSERTING " + document.SelfLink + ":" + document.Title);
                    // existingDocument is pointed at the inserted entity so that the final mapping
                    // returns it in both branches.
                    existingDocument = velnelorDocumentToStore;
                    c.Insert(velnelorDocumentToStore);
                }
            });
               if (updatePulse)
               {
                   SendUpdatePulse(document.SelfLink);
               }
               this._logger.LogDebug("Saved metadata for document " + document.SelfLink + ":" + document.Title);
               // The mapping happens outside the connection delegate, using whichever entity the
               // delegate left in existingDocument.
               return DocumentMapper.Map(existingDocument);
        }

        /// <summary>
        /// Mutates the caller's DesktopFile with the on-disk size and write date before storing it.
        /// Rows are matched on self link, version and read-only flag together.
        /// </summary>
        public void UpdateFileContentsFields(DesktopFile file, FileInfoAbstraction fileInfoAbstraction)
        {
            file.SizeInBytesOnDiskOnDownload = fileInfoAbstraction.SizeOnDisk;
            file.DateWrittenToDiskOnDownload = fileInfoAbstraction.DateUpdatedOnDiskUtc;
            var any = Any(d => d.SelfLink == file.SelfLink.AbsoluteUri && d.Version == file.Version && d.LastModeOfOpenWasReadOnly == file.LastModeOfOpenWasReadOnly);
            if (!any)
            {
                this._logger.LogDebug("UpdateFileContentsFields - SAVE");
                // When no row matches, the full file is saved through SaveOrUpdate, which inserts
                // it and publishes the pulse itself, so this method returns early.
                SaveOrUpdate(file);
                return;
            }
            this._logger.LogDebug("UpdateFileContentsFields - UPDATE");
            // Dates are stored as Unix timestamps and the boolean flag as 1 or 0. All rows
            // matching the triple get the new path, name, folder, hash and size.
            ActionRunWithinWritableConnection(c => c.Execute("UPDATE DesktopDocumentToStore SET FilePath=?, FileName=?, DateWrittenToDiskOnDownloadUtc=?, FolderPath=?, ContentHash=?, SizeInBytesOnDiskOnDownload=? WHERE SelfLink=? and Version=? and LastModeOfOpenWasReadOnly=?;",
                file.FilePath,
                file.FileName,
                file.DateWrittenToDiskOnDownload.ToUnixTimeStamp(),
                file.FolderPath(),
                file.ContentHash,
                file.SizeInBytesOnDiskOnDownload,
                file.SelfLink.ToNullableString(),
                file.Version,
                file.LastModeOfOpenWasReadOnly ? 1 : 0));
            SendUpdatePulse(file.SelfLink);
        }

        /// <summary>
        /// Changes the flag on every desktop row with this path and self link. It does not check
        /// that a row exists, so with no match nothing changes, but the pulse is still sent.
        /// </summary>
        public void UpdateLastOpenedAsReadOnly(DesktopFile desktopFile, Boolean lastModeOfOpenWasReadOnly)
        {
            ActionRunWithinWritableConnection(c => c.Execute("UPDATE DesktopDocumentToStore SET LastModeOfOpenWasReadOnly=? WHERE FilePath=? and SelfLink=?;",
                     lastModeOfOpenWasReadOnly,
                     desktopFile.FilePath, desktopFile.SelfLink.ToNullableString()));
                 SendUpdatePulse(desktopFile.SelfLink);
        }

        /// <summary>
        /// Like UpdateFileContentsFields, but it writes only path, name, write date and folder.
        /// Content hash and size are left as stored.
        /// </summary>
        public void UpdateFileLocationFields(DesktopFile file)
        {
            var any = Any(d => d.SelfLink == file.SelfLink.AbsoluteUri && d.Version == file.Version && d.LastModeOfOpenWasReadOnly == file.LastModeOfOpenWasReadOnly);
            if (!any)
            {
                this._logger.LogDebug("UpdateFileLocation - SAVE");
                // This method and SaveOrUpdate(DesktopFile) test the same predicate before calling
                // each other. Each one hands off only in the case the other one handles.
                SaveOrUpdate(file);
                return;
            }
            this._logger.LogDebug("UpdateFileLocation - UPDATE");
            ActionRunWithinWritableConnection(
                c =>
                    c.Execute(
                        @"UPDATE DesktopDocumentToStore
                SET
                       FilePath = ?,
                       FileName = ?,
                       DateWrittenToDiskOnDownloadUtc = ?,
                       FolderPath = ?
                WHERE SelfLink= ? and Version = ? and LastModeOfOpenWasReadOnly = ?;",
                        file.FilePath, file.FileName, file.DateWrittenToDiskOnDownload.ToUnixTimeStamp(), file.FolderPath(), file.SelfLink.ToNullableString(), file.Version, file.LastModeOfOpenWasReadOnly?1:0));
                    SendUpdatePulse(file.SelfLink);
        }

        /// <summary>
        /// Rewrites Version on rows with this path and self link. Unlike the other writers, it
        /// publishes no UISaveEvent.
        /// </summary>
        public void UpdateDesktopVersion(DesktopFile desktopFile, Document uploadedVersionDocument)
        {
            var updateCommand = "UPDATE DesktopDocumentToStore SET Version=? WHERE FilePath=? AND SelfLink=?;";
            // This string exists only for the log line: the parameter values are appended after
            // the SQL text. The command that actually runs uses the ? placeholders.
            var updateCommandWithParams = string.Format(updateCommand + " {0},{1},{2}", uploadedVersionDocument.Version, desktopFile.FilePath, desktopFile.SelfLink.ToNullableString());
            this._logger.LogDebug("Execute MDS sql - " + updateCommandWithParams);
            this.ActionRunWithinWritableConnection(c => c.Execute(updateCommand,
                uploadedVersionDocument.Version, desktopFile.FilePath, desktopFile.SelfLink.ToNullableString()));
        }

        /// <summary>
        /// Matches on self link, version and read-only flag. An existing row gets only its location
        /// fields updated and is then re-read by FilePath. A new row is inserted and the same
        /// instance that was passed in is returned, not a re-read copy.
        /// </summary>
        public DesktopFile SaveOrUpdate(DesktopFile file)
        {
            var any = Any(d => d.SelfLink == file.SelfLink.AbsoluteUri && d.Version == file.Version && d.LastModeOfOpenWasReadOnly == file.LastModeOfOpenWasReadOnly);
            if (any)
            {
                this._logger.LogDebug(string.Format("Updating exisiting document {0} version {1} with size {2}", file.SelfLink.AbsoluteUri, file.Version, file.SizeInBytesOnDiskOnDownload));
                UpdateFileLocationFields(file);
                // The re-read goes through GetDesktopFileFor, so it throws if another desktop row
                // shares this path.
                return GetDesktopFileFor(file.FilePath);
            }
            this._logger.LogDebug(string.Format("Inserting new document {0} version {1} with size {2}", file.SelfLink.AbsoluteUri, file.Version, file.SizeInBytesOnDiskOnDownload));
            Insert(new DesktopDocumentToStore(file));
            SendUpdatePulse(file.SelfLink);
            return file;
        }

        /// <summary>
        /// With both exception lists empty, FlushExcept deletes every desktop row and then every
        /// remote row, since none can still match a desktop row.
        /// </summary>
        public void FlushMetadata()
        {
            this.FlushExcept(Enumerable.Empty<string>(), Enumerable.Empty<string>());
        }

        /// <summary>
        /// Builds SQL text by concatenating quoted values. Each single quote inside a value is
        /// doubled, and a null entry becomes the empty literal ''.
        /// </summary>
        public void FlushExcept(IEnumerable<string> contentDirectoriesNotDeleted, IEnumerable<string> recentDocumentUris)
        {
            var folderJoin = string.Empty;
            // The folder list is materialised once, because it is checked with Any and then
            // enumerated again for the join.
            var folderPaths = contentDirectoriesNotDeleted as IList<string> ?? contentDirectoriesNotDeleted.ToList();
            if (folderPaths.Any())
            {
                // The same folder list is later excluded against both FolderPath and FilePath. For
                // example, C:\A produces 'C:\A' in each NOT IN list.
                folderJoin = string.Join(",", folderPaths.Select(d => "'" + d?.Replace("'", "''") + "'"));
            }
            else
            {
                this._logger.LogDebug("Empty except. Purging ALL.");
            }
            var recentDocsPartial = new StringBuilder();
            foreach (var d in recentDocumentUris)
            {
                recentDocsPartial.AppendFormat("'{0}'", d?.Replace("'", "''"));
                // A comma is added after each item except the one equal to the sequence's last
                // element.
                if (d != recentDocumentUris.Last()) recentDocsPartial.Append(",");
            }
            string selfLinkJoin = recentDocsPartial.ToString();

            // Formatting happens in two stages. Here {{0}} survives as a literal {0}, and {0}
            // becomes either nothing or "AND SelfLink NOT IN ({1})", added only when there are
            // recent URIs.
            var ddsDeleteCommandWithExceptionParams = string.Format(@"DELETE FROM DesktopDocumentToStore 
 WHERE FolderPath NOT IN({{0}}) AND FilePath NOT IN ({{0}}) {0};", string.IsNullOrWhiteSpace(selfLinkJoin)?string.Empty:"AND SelfLink NOT IN ({1})");

            // The second stage fills the folder list into both {0} slots and the URI list into
            // {1}. An empty folder list gives NOT IN (), which SQLite treats as true for every
            // row, so all desktop rows outside the recent URIs are deleted.
            ddsDeleteCommandWithExceptionParams = string.Format(ddsDeleteCommandWithExceptionParams,
                folderJoin,
                selfLinkJoin);
            this._logger.LogDebug("Execute MDS sql - {0}", ddsDeleteCommandWithExceptionParams);
            // This delete must run before the remote cleanup, because that cleanup treats any
            // remote row without a matching desktop (SelfLink, Version) pair as orphaned.
            this.ExecuteNonQuery(ddsDeleteCommandWithExceptionParams);

            // Now clear out VelnelorDocumentToStore.
            // The LEFT JOin returns any rows in VelnelorDocumentToStore that don't have a matching SlefLink and Version pair
            var hdsDeleteCommandWithExceptionParams = string.Format(
@"DELETE FROM VelnelorDocumentToStore 
 WHERE Id IN (
   SELECT hd.Id 
     FROM VelnelorDocumentToStore as hd LEFT JOIN DesktopDocumentToStore as dd
        ON dd.SelfLink = hd.SelfLink AND dd.Version = hd.Version
      WHERE dd.SelfLink is NULL {0});",string.IsNullOrWhiteSpace(selfLinkJoin)?string.Empty:"AND hd.SelfLink NOT IN ({0})");

            // If there are no recent URIs, the first Format left no placeholder and this call
            // returns the string unchanged. Otherwise the URI list is excluded from deletion.
            hdsDeleteCommandWithExceptionParams = string.Format(hdsDeleteCommandWithExceptionParams,
                selfLinkJoin);
            
            this._logger.LogDebug("Execute MDS sql - " + hdsDeleteCommandWithExceptionParams);
            this.ExecuteNonQuery(hdsDeleteCommandWithExceptionParams);
        }

        /// <summary>
        /// Removes desktop rows for one path only. The pulse carries a null self link because no
        /// document link is known here.
        /// </summary>
        public void FlushDesktopMetadata(string filePath)
        {
            var deleteCommandWithParams = @"DELETE FROM DesktopDocumentToStore WHERE FilePath=?";
            this._logger.LogDebug("Execute MDS sql - " + deleteCommandWithParams);
            this.ActionRunWithinWritableConnection(c => c.Execute(deleteCommandWithParams, filePath));
            SendUpdatePulse(null);
        }

        /// <summary>
        /// Deletes every remote row for this link, across all versions.
        /// </summary>
        public void FlushVelnelorMetadata(Uri documentUri)
        {
            var deleteCommandWithParams = @"DELETE FROM VelnelorDocumentToStore WHERE SelfLink=?";
            this._logger.LogDebug("Execute MDS sql - " + deleteCommandWithParams);
            this.ActionRunWithinWritableConnection(c => c.Execute(deleteCommandWithParams, documentUri.ToNullableString()));
            SendUpdatePulse(documentUri);
        }

        /// <summary>
        /// The old table is found through sqlite_master. When it is absent, the scalar read yields
        /// false and nothing else runs.
        /// </summary>
        [Obsolete]
        public void MigrateAnyExistingOldSchema(IRecentFileStore recentFileStore, IOfflineFileStore offlineFileStore)
        {
            //if no table then skip;
            if (this.ExecuteScalar<bool>("SELECT 1 FROM sqlite_master WHERE type='table' AND name='VelnelorDocumentMetadata';"))
            {
                List<VelnelorDocumentMetadata> datas;
                // All old rows are read and the read-only connection is closed before any write
                // connection opens.
                using (var c = new SQLiteConnection(this.DatabasePath, SQLiteOpenFlags.ReadOnly, false))
                {
                    datas = c.Table<VelnelorDocumentMetadata>().Where(d => true).ToList();
                }
                // Each old row becomes one desktop row and one remote row. Only rows flagged as
                // available offline also get an entry in the offline file store.
                foreach (var oldData in datas)
                {
                    using (var c = new SQLiteConnection(this.DatabasePath, false))
                    {
                        c.Insert(oldData.MigratedDesktopDocument);
                        c.Close();
                    }
                    using (var c = new SQLiteConnection(this.DatabasePath, false))
                    {
                        c.Insert(oldData.MigratedDocument);
                        c.Close();
                    }
                    if (oldData.IsAvailableOffline)
                    {
                        offlineFileStore.AddOrUpdateOfflineFile(new OfflineFileData()
                        {
                            FileExtension = Path.GetExtension(oldData.FileName),
                            FileName = oldData.FileName,
                            FileSize = oldData.SizeInBytesInVelnelor,
                            SelfLink = oldData.SelfLink,
                            WebLink = oldData.WebLink
                        });
                    }
                }

                // The old table is emptied and dropped only after every row has been copied, so if
                // an earlier step throws, the old table remains.
                using (var c = new SQLiteConnection(this.DatabasePath, false))
                {
                    c.DeleteAll<VelnelorDocumentMetadata>();
                    c.DropTable<VelnelorDocumentMetadata>();
                }
            }
        }

        /// <summary>
        /// Looks up the remote row for the desktop file's exact self link and version.
        /// SingleOrDefault throws if two rows match both values.
        /// </summary>
        private Document GetVelnelorDocumentFor(DesktopFile desktopFile)
        {
            this._logger.LogDebug("Fetch HD for " + desktopFile.SelfLink);
            var dDoc = RunWithinReadOnlyConnection(c =>
            {
                var ddoc = c.Table<VelnelorDocumentToStore>().SingleOrDefault(hd => hd.SelfLink == desktopFile.SelfLink.AbsoluteUri && hd.Version == desktopFile.Version);
                return ddoc;
            });
            if (dDoc == null)
            {
                return null;
            }
            this._logger.LogDebug("Fetched HD for " + desktopFile.SelfLink);
            return DocumentMapper.Map(dDoc);
        }

        /// <summary>
        /// A null selfLink is passed through as is, as FlushDesktopMetadata does.
        /// </summary>
        private void SendUpdatePulse(Uri selfLink)
        {
            this._tinyMessengerHub.Publish(new UISaveEvent(selfLink));
        }
    }
}
