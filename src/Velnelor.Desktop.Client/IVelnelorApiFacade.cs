/*
 * High-level API operations driven by URIs: the entry call, content download, typed GETs, document
 * and version creation, locking, and offline and recent-item management.
 */
using System;

using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Client
{
    public interface IVelnelorApiFacade
    {
        RestOperationResponse Entry();
        RestOperationResponse DownloadContentToDisk(Uri contentUri, string outputFileName, DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General);

        IGetResponse<T> Get<T>(Uri location, DateTime? modifiedSinceDate = null) where T : new();

        /// <summary>
        /// Returns the new document, and through the out parameter the link to upload its file
        /// content to.
        /// </summary>
        Document CreateNewDocument(Uri createLink, string title, string extension, string filePath, out Uri uploadLink);
        /// <summary>
        /// Version creation also takes the document's last-modified date, the extension without its
        /// dot and a version note.
        /// </summary>
        Document CreateNewDocumentVersion(Uri createVersionLink, string filePath, DateTime? documentLastModifiedDate, string extensionWithoutDot, string versionNote, out Uri uploadLink);

        RestOperationResponse Lock(Uri uri);
        void UnLock(Uri uri);


        void PostMarketingMessage();

        #region Offline
        void DeleteUpload(Uri uploadLinkToDelete);

        RestOperationResponse OfflineAdd(Uri offlineLink, Uri selfLink);
        void OfflineRemove(Uri offlineItemLink);
        void RecentRemove(Uri deleteLink);
        void LogoutUser();
        #endregion
    }
}
