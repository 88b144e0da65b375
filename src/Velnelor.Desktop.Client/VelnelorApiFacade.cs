/*
 * Offers the client's server operations by building URIs and JSON bodies and handing them to IApi,
 * which handles authentication retries and error statuses. Fixed endpoints come from configuration
 * in the constructor; the other URIs arrive as links taken from earlier responses. Creating a
 * document or a version takes three requests in order. First it POSTs metadata to get an upload
 * link, then it uploads the file content there. Last, it GETs the document's self link so the
 * returned Document reflects the upload, falling back to the create response when that read yields
 * no entity.
 */
using System;
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Client
{
    public class VelnelorApiFacade : IVelnelorApiFacade
    {
        public const string RateLimitResetHeader = "Retry-After";

        private readonly Uri _entryUri;
        private readonly IApi _api;
        private readonly Uri _marketingUri;
        private readonly Uri _loginUri;
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<VelnelorApiFacade>();

        public VelnelorApiFacade(IConfiguration configuration, IApi api)
        {
            _marketingUri = configuration.MarketingUri;
            _entryUri = new Uri(configuration.APIHost + "/entry");
            _loginUri = new Uri(configuration.LoginHost + "/logout");
            _api = api;
        }

        public RestOperationResponse Entry()
        {
            return _api.HttpGet(_entryUri, null);
        }

        public IGetResponse<T> Get<T>(Uri location, DateTime? modifiedSinceDate = null)
            where T : new()
        {
            var restOperationResults = _api.HttpGet(location, modifiedSinceDate);
            return new ApiResponse<T>(restOperationResults);
        }

        public Document CreateNewDocument(Uri createLink, string title, string extension, string filePath, out Uri uploadLink)
        {
            // Built from an anonymous object, so the JSON property names are the C# names
            // extension and title.
            var body = new
                           {
                               extension,
                               title
                           }.ToJson();

            var response = _api.HttpPost(createLink, body);
            // On an error response, both the return value and uploadLink are null and nothing is
            // uploaded.
            if (response.HasError)
            {
                _log.LogDebug("ERROR FOUND{0}", response.StatusCode);
                uploadLink = null;
                return null;
            }

            _log.LogDebug("no error from upload");
            var documentResponse = DynamicParser.Map<DocumentResponse>(response.ResponseText);
            var document = documentResponse.Map();

            // The MIME type is derived locally from the extension here, whereas a new version uses
            // the MIME type returned by the server.
            var mimeType = MimeTypes.GetMimeType(extension);
            uploadLink = document.UploadLink;
            _log.LogInformation(
                "Uploading content of document at {0} using file {1} with Mime-Type {2}",
                uploadLink,
                filePath,
                mimeType);
            _api.PostFile(uploadLink, filePath, mimeType);

            var updatedDocumentResponse = Get<DocumentResponse>(document.SelfLink);
            // The null-conditional check covers an error response, whose Entity stays null.
            if (updatedDocumentResponse?.Entity != null)
            {
                return updatedDocumentResponse.Entity.Map();
            }

            return document;
        }

        public Document CreateNewDocumentVersion(Uri createVersionLink, string filePath, DateTime? documentLastModifiedDate, string extensionWithoutDot, string versionNote, out Uri uploadLink)
        {
            // Assigned first so the out parameter has a value on the early return below.
            uploadLink = null;
            // Rejected before any request is made, so no version is created for an empty path.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), $"Can't upload a file with an empty file path at {createVersionLink}.");
            }

            var body = new
                           {
                               extension = extensionWithoutDot,
                               versionNote
                           }.ToJson();

            _log.LogDebug("logging CreateNewVersion");
            var response = _api.HttpPost(createVersionLink, body);
            if (response.HasError)
            {
                _log.LogDebug("ERROR FOUND{0}", response.StatusCode);
                return null;
            }

            _log.LogDebug("no error from upload");
            var documentResponse = DynamicParser.Map<DocumentResponse>(response.ResponseText);
            var mimeType = documentResponse.MimeType;
            uploadLink = documentResponse.Links.GetLink("upload");

            _log.LogInformation("Uploading content of document at {0} using file {1} with Mime-Type {2}", uploadLink, filePath, mimeType);
            _api.PostFile(uploadLink, filePath, mimeType);

            var documentSelfLink = documentResponse.Links.GetLink("self");
            // Passes the local last-modified date through as the modified-since date of this read.
            var upudatedDocumentResponse = Get<DocumentResponse>(documentSelfLink, documentLastModifiedDate);
            if (upudatedDocumentResponse?.Entity != null)
            {
                return upudatedDocumentResponse.Entity.Map();
            }

            return documentResponse.Map();
        }

        public RestOperationResponse Lock(Uri uri)
        {
            return _api.HttpPost(uri, string.Empty);
        }

        public void UnLock(Uri uri)
        {
            _api.HttpDelete(uri);
        }

        public void PostMarketingMessage()
        {
            _api.HttpPost(_marketingUri, string.Empty);
        }

        /// <summary>
        /// Goes through HttpPostAndForget, so a failed logout request is discarded rather than
        /// thrown.
        /// </summary>
        public void LogoutUser()
        {
            _api.HttpPostAndForget(_loginUri, string.Empty);
        }

        public RestOperationResponse OfflineAdd(Uri offlineLink, Uri selfLink)
        {
            // Produces a body with a links array holding one entry whose rel is document and whose
            // href is the absolute self link.
            var body = new
                           {
                               links = new[]
                                           {
                                               new
                                                   {
                                                       rel = "document",
                                                       href = selfLink.AbsoluteUri
                                                   }
                                           }
                           }.ToJson();
            return _api.HttpPost(offlineLink, body);
        }

        public void OfflineRemove(Uri offlineItemLink)
        {
            _api.HttpDelete(offlineItemLink);
        }

        public void RecentRemove(Uri deleteLink)
        {
            _api.HttpDelete(deleteLink);
        }

        public void DeleteUpload(Uri uploadLinkToDelete)
        {
            _api.HttpDelete(uploadLinkToDelete);
        }

        /// <summary>
        /// Returns null when the wrapper produced no response.
        /// </summary>
        public RestOperationResponse DownloadContentToDisk(Uri contentUri, string outputFileName, DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General)
        {
            return _api.GetFile(contentUri, outputFileName, lastModified, reason);
        }
    }
}
