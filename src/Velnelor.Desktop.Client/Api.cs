/*
 * Sends HTTP requests through the injected wrapper and turns each response into a result or a
 * typed exception. Every checked call follows the same sequence: it performs the request, then
 * passes the response to CheckAuthentication with a lambda that repeats the same request, then
 * runs Validate on the final response. A 401 carrying an expired-token marker triggers a
 * credentials refresh and one replay of the request; any other 401 throws
 * VelnelorAuthenticationException. Validate maps error statuses first through the table built in
 * the constructor, then by status range.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Client
{
    public class Api : IApi
    {
        private readonly IHttpWrapper _httpWrapper;
        private readonly ICredentialsManager _credentialsManager;
        private readonly ILogger _log;
        /// <summary>
        /// Maps status codes to factories so that each throw builds a fresh exception from that
        /// response's details, such as Location and body for 409 or the back-off header for 429.
        /// </summary>
        private readonly Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>> _knownErrorCodes;

        public Api(IConfiguration configuration, IHttpWrapper httpWrapper, IVelnelorDesktopLogger logger, ICredentialsManager credentialsManager)
        {
            _httpWrapper = httpWrapper;
            // Applies the configuration to the wrapper once, before any request is sent.
            _httpWrapper.With(configuration);
            _credentialsManager = credentialsManager;
            _log = logger.GetLog<Api>();
            _knownErrorCodes = SetupKnownExceptions();
        }

        public void HttpDelete(Uri unlockUri)
        {
            var response = _httpWrapper.Delete(unlockUri);
            // The lambda repeats the same delete so that CheckAuthentication can replay it after a
            // token refresh; the other methods build their replays the same way.
            Func<RestOperationResponse> apiAction = () => _httpWrapper.Delete(unlockUri);
            response = CheckAuthentication(apiAction, response);
            Validate(response);
        }

        public RestOperationResponse HttpGet(Uri uri, DateTime? modifiedSinceDate)
        {
            var response = _httpWrapper.Get(uri, RestService.Json, modifiedSinceDate);
            _log.LogDebug("Processing: sc:{0} from:{1}", response.StatusCode, response.Location);
            Func<RestOperationResponse> apiAction = () => _httpWrapper.Get(uri, RestService.Json, modifiedSinceDate);
            response = CheckAuthentication(apiAction, response);
            Validate(response);
            return response;
        }

        public RestOperationResponse HttpPost(Uri uri, string body)
        {
            var response = _httpWrapper.Post(uri, body);
            _log.LogDebug("Processing: sc:{0} from:{1}", response.StatusCode, response.Location);
            Func<RestOperationResponse> apiAction = () => _httpWrapper.Post(uri, body);
            response = CheckAuthentication(apiAction, response);
            Validate(response);
            return response;
        }

        /// <summary>
        /// Skips authentication handling and validation, and the catch discards any exception from
        /// the wrapper, so the caller gets no signal of success or failure.
        /// </summary>
        public void HttpPostAndForget(Uri uri, string body)
        {
            try
            {
                _httpWrapper.Post(uri, body);
            }
            catch
            {
            }
        }

        public RestOperationResponse GetFile(Uri contentUri, string outputFileName, DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General)
        {
            var response = _httpWrapper.GetFile(contentUri, outputFileName, string.Empty, lastModified, reason);
            // A null response is returned before CheckAuthentication, which would otherwise
            // dereference it, so callers of GetFile must handle null.
            if (response == null)
            {
                return null;
            }

            Func<RestOperationResponse> apiAction = () => _httpWrapper.GetFile(contentUri, outputFileName, string.Empty, lastModified, reason);
            response = CheckAuthentication(apiAction, response);
            Validate(response);
            return response;
        }

        public void PostFile(Uri uploadLink, string filePath, string mimeType)
        {
            var response = _httpWrapper.PostFile(uploadLink, filePath, mimeType);
            // Same null guard as GetFile: when the wrapper returns null, nothing is checked or
            // validated.
            if (response == null)
            {
                return;
            }

            Func<RestOperationResponse> apiAction = () => _httpWrapper.PostFile(uploadLink, filePath, mimeType);
            response = CheckAuthentication(apiAction, response);
            Validate(response);
        }

        /// <summary>
        /// Returns the response untouched unless it is a 401. The replayed response does not pass
        /// through this check again, so a call is retried at most once, though Validate still runs
        /// on it afterwards.
        /// </summary>
        private RestOperationResponse CheckAuthentication(Func<RestOperationResponse> apiAction, RestOperationResponse response)
        {
            if (!response.IsUnauthorized)
            {
                return response;
            }

            if (IsTokenExpired(response.WWWAuthenticateHeader))
            {
                _log.LogDebug("token expired:{0}", response.WWWAuthenticateHeader);
                _credentialsManager.RefreshCredentials();
                _log.LogDebug("retrying previous action");
                return apiAction();
            }

            throw new VelnelorAuthenticationException(VelnelorAuthenticationErrorResponse.Parse(response.WWWAuthenticateHeader), response.StatusCode);
        }

        private bool IsTokenExpired(string wwwAuthenticateHeader)
        {
            // A null or blank header counts as not expired, which leads to
            // VelnelorAuthenticationException instead of a retry.
            return !string.IsNullOrWhiteSpace(wwwAuthenticateHeader) && wwwAuthenticateHeader.Contains("#TokenExpired");
        }

        /// <summary>
        /// Does nothing for a non-error response. For an error, the known-code table is checked
        /// first, so 404 and 410 both become VelnelorDeletedException; for example, a 400 matches
        /// neither the table nor the 5xx checks and becomes VelnelorApiException.
        /// </summary>
        private void Validate(RestOperationResponse response)
        {
            if (response.IsHttpStatusCodeAnError)
            {
                if (_knownErrorCodes.ContainsKey(response.StatusCode))
                {
                    _log.LogDebug("known error");
                    throw _knownErrorCodes[response.StatusCode](response);
                }

                _log.LogDebug("unknown error");

                if ((response.StatusCode == HttpStatusCode.BadGateway) || (response.StatusCode == HttpStatusCode.GatewayTimeout))
                {
                    throw new TransientConnectionIssueException($"{(int)response.StatusCode} - {response.StatusCode} received from the server.");
                }

                // Any other status from 500 to 599 counts as a transient server fault; an error
                // outside this range becomes a plain VelnelorApiException.
                if (((int)response.StatusCode >= 500) && ((int)response.StatusCode < 600))
                {
                    throw new TransientServerIssueException($"{(int)response.StatusCode} - {response.StatusCode} received from the server.");
                }

                throw new VelnelorApiException(response.StatusCode);
            }
        }

        private Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>> SetupKnownExceptions()
        {
            return new Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>>
            {
                {HttpStatusCode.Conflict, ror => new VelnelorConflictException(ror.StatusCode, ror.Location, ror.ResponseText)},
                {HttpStatusCode.Forbidden, ror => new VelnelorPermissionException(ror.StatusCode)},
                {HttpStatusCode.NotFound, ror => new VelnelorDeletedException(ror.StatusCode)},
                {HttpStatusCode.Gone, ror => new VelnelorDeletedException(ror.StatusCode)},
                {HttpStatusCode.TooManyRequests, ror => new VelnelorApiSaturatedException(ror.StatusCode, ror.BackOffLimitHeader)}
            };
        }
    }
}
