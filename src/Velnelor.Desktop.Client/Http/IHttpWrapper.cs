/*
 * Contract for the HTTP layer: GETs, posts, deletes, file download and file upload, each returning
 * a RestOperationResponse, plus methods to turn OAuth on or off and to supply configuration.
 */
using System;

using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Client.Http
{
    public interface IHttpWrapper
    {
        RestOperationResponse Get(Uri location, RestService serviceType, System.DateTime? modifiedSinceDate = null);
        RestOperationResponse Get(Uri uri, string customServiceType);

        RestOperationResponse Post(Uri location, string body, string contentType);
        RestOperationResponse Post(Uri location, string body);

        RestOperationResponse Delete(Uri deleteUri);
        /// <summary>
        /// The defaults are no content-type override, no last-modified date and the General
        /// download reason.
        /// </summary>
        RestOperationResponse GetFile(Uri contentUri, string outputFileName, string contentTypeOverride = "", DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General);
        RestOperationResponse PostFile(Uri uploadLink, string filePath, string contentType);
        void WithoutOAuth();
        void WithOAuth();
        void With(IConfiguration configuration);
    }
}
