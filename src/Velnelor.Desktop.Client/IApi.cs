/*
 * Small request surface for the API: delete, post, GET with an optional modified-since date, and
 * file download and upload.
 */
using System;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Communication.Proxy;

namespace Velnelor.Desktop.Client
{
    public interface IApi
    {
        void HttpDelete(Uri unlockUri);
        RestOperationResponse HttpPost(Uri uri, string body);
        /// <summary>
        /// This method returns nothing, so the caller gets no response from this post.
        /// </summary>
        void HttpPostAndForget(Uri uri, string body);
        RestOperationResponse HttpGet(Uri uri, DateTime? modifiedSinceDate);
        RestOperationResponse GetFile(Uri contentUri, string outputFileName, DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General);
        void PostFile(Uri uploadLink, string filePath, string mimeType);
    }
}
