/*
 * Obtains OAuth tokens by posting form-encoded grants to the login host's /token endpoint,
 * exchanging either an authorization code or a refresh token. Both paths go through PostForToken.
 * It turns OAuth off on the wrapper for the request and back on afterwards, and it retries
 * connection and server failures with a linearly growing pause, up to the configured count. Token
 * errors become typed exceptions. Successful responses become Credentials whose expiry is computed
 * from expires_in against UTC now.
 */
using System;
using System.Net;
using System.Threading;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Client
{
    public class VelnelorApiTokenFacade : IVelnelorApiTokenFacade
    {
        protected const string TokenContentType = "application/x-www-form-urlencoded";
        protected readonly string ClientId;
        protected readonly string RedirectUri;
        private readonly ILogger _log;
        private readonly IHttpWrapper _httpWrapper;
        private readonly Uri _tokenUri;
        private readonly int _retryMaxTimes;
        private readonly int _retryBaseIntervalInSeconds;

        public VelnelorApiTokenFacade(IConfiguration configuration, IVelnelorDesktopLogger logger, IHttpWrapper httpWrapper)
        {
            _httpWrapper = httpWrapper;
            _tokenUri = new Uri(configuration.LoginHost + "/token");
            _log = logger.GetLog<VelnelorApiTokenFacade>();
            _retryMaxTimes = configuration.Retry_MaxTimes;
            _retryBaseIntervalInSeconds = configuration.Retry_BaseIntervalInSeconds;
            ClientId = configuration.ClientId;
            RedirectUri = configuration.RedirectUri;
            _httpWrapper.With(configuration);
        }

        /// <summary>
        /// True from 10 seconds before expiry onwards; for example, credentials issued with
        /// expires_in 3600 need refreshing 3590 seconds after issue.
        /// </summary>
        public static bool NeedsRefreshing(Credentials credentials)
        {
            return (credentials.Expires.AddSeconds(-10) <= DateTime.UtcNow);
        }

        public Credentials GetCredentials(string authenticationCode)
        {
            _log.LogDebug("GET credentials");
            // Only the authorization code is escaped; ClientId and RedirectUri are inserted
            // exactly as configured.
            var tokenBody = string.Format("grant_type=authorization_code&client_id={0}&redirect_uri={1}&code={2}", ClientId, RedirectUri, Uri.EscapeDataString(authenticationCode));
            var response = PostForToken(tokenBody);
            return new Credentials(response.access_token, DateTime.UtcNow.AddSeconds(response.expires_in), response.refresh_token);
        }

        public Credentials Refresh(string refreshToken)
        {
            _log.LogDebug("GET Refresh of credentials");
            // The refresh token is URL encoded before it is appended.
            var body = "grant_type=refresh_token" + "&client_id=" + ClientId + "&refresh_token=" + Uri.EscapeDataString(refreshToken);
            var response = PostForToken(body);
            return new Credentials(response.access_token, DateTime.UtcNow.AddSeconds(response.expires_in), response.refresh_token);
        }

        protected VelnelorAuthenticationSuccessResponse PostForToken(string tokenBody)
        {
            // Counts retryable failures only; once the count reaches _retryMaxTimes, the Temporary
            // helpers throw RetryThresholdReachedException instead of sleeping.
            var failureCount = 0;
            do
            {
                try
                {
                    // The token request goes out without OAuth. The inner finally restores OAuth
                    // even when the post or the parsing throws, so the wrapper returns to OAuth
                    // mode for other requests.
                    _httpWrapper.WithoutOAuth();
                    try
                    {
                        var restOperation = _httpWrapper.Post(_tokenUri, tokenBody, TokenContentType);
                        RaiseExceptionIfErrorReturned(restOperation);
                        return DynamicParser.Map<VelnelorAuthenticationSuccessResponse>(restOperation.ResponseText);
                    }
                    finally
                    {
                        _httpWrapper.WithOAuth();
                    }
                }
                catch (WebException webException)
                {
                    // Only network-level errors and transient 5xx failures are retried; forbidden
                    // and authentication exceptions leave the loop at once.
                    failureCount++;
                    TemporaryConnectionProblem(failureCount, webException);
                }
                catch (TransientConnectionIssueException exception)
                {
                    failureCount++;
                    TemporaryConnectionProblem(failureCount, exception);
                }
                catch (TransientServerIssueException exception)
                {
                    failureCount++;
                    TemporaryServerProblem(failureCount, exception);
                }
            }
            while (failureCount < _retryMaxTimes);

            throw new RetryThresholdReachedException(RetryFailureReason.ConnectivityIssue);
        }

        private static int CalculateRetryInterval(int retryIntervalBaseInSeconds, int failureCount)
        {
            // Grows linearly and is expressed in milliseconds: with a base of 5 seconds, the first
            // failure waits (5 + 5*1*2)*1000 = 15000 ms and the second waits 25000 ms.
            return Convert.ToInt32((retryIntervalBaseInSeconds + (retryIntervalBaseInSeconds * failureCount * 2)) * 1000);
        }

        private static void RaiseExceptionIfErrorReturned(RestOperationResponse restOperation)
        {
            var statusCode = restOperation.StatusCode;
            // Any status other than 200 is treated as an error here, including other 2xx codes.
            if (statusCode != HttpStatusCode.OK)
            {
                VelnelorAuthenticationErrorResponse authenticationErrorResponse = null;
                // A 400 body is parsed into error details for the VelnelorAuthenticationException
                // thrown at the end; other unmatched codes, such as 401, throw it with null
                // details.
                if (statusCode == HttpStatusCode.BadRequest)
                {
                    authenticationErrorResponse = DynamicParser.Map<VelnelorAuthenticationErrorResponse>(restOperation.ResponseText);
                }
                else if ((statusCode == HttpStatusCode.BadGateway) || (statusCode == HttpStatusCode.GatewayTimeout))
                {
                    throw new TransientConnectionIssueException($"Status code: {statusCode} - received while asking/refreshing the token");
                }
                else if (((int)statusCode >= 500) && ((int)statusCode < 600))
                {
                    throw new TransientServerIssueException($"Status code: {statusCode} - received while asking/refreshing the token");
                }
                else if (statusCode == HttpStatusCode.Forbidden)
                {
                    // A 403 becomes VelnelorForbiddenException, which CredentialsManager handles by
                    // clearing stored credentials.
                    throw new VelnelorForbiddenException(restOperation.ResponseText.FromJson<VelnelorForbiddenExceptionResponse>().Error_Description);
                }

                throw new VelnelorAuthenticationException(authenticationErrorResponse, restOperation.StatusCode);
            }
        }

        private void TemporaryConnectionProblem(int failureCount, Exception webException)
        {
            // With _retryMaxTimes of 3, the third consecutive failure throws instead of sleeping,
            // so at most three attempts are made.
            if (failureCount >= _retryMaxTimes)
            {
                throw new RetryThresholdReachedException(RetryFailureReason.ConnectivityIssue);
            }

            _log.LogWarning(string.Format("Retrying to post to /token because an exception was caught: {0}", webException));
            SleepForSomeTime(failureCount);
        }

        private void TemporaryServerProblem(int failureCount, Exception webException)
        {
            // Same threshold as TemporaryConnectionProblem, but the failure reason reported is
            // ServerProblem.
            if (failureCount >= _retryMaxTimes)
            {
                throw new RetryThresholdReachedException(RetryFailureReason.ServerProblem);
            }

            _log.LogWarning(string.Format("Retrying to post to /token because an exception was caught: {0}", webException));
            SleepForSomeTime(failureCount);
        }

        private void SleepForSomeTime(int failureCount)
        {
            var pauseTime = CalculateRetryInterval(_retryBaseIntervalInSeconds, failureCount);
            _log.LogWarning(string.Format("Waiting for {0}ms before retrying", pauseTime));
            // Blocks the calling thread; during a refresh from CredentialsManager, that thread
            // still holds the refresh write lock for the whole wait.
            Thread.Sleep(pauseTime);
        }
    }
}
