/*
 * Wraps the recent-items REST endpoints. It posts a document to the user's recent list, registers
 * a view against a document's own link, and reads the list using a modified-since date. Every
 * request goes through HttpGet or HttpPost, which send once and pass the response, with a retry
 * delegate, to ProcessRestOperationResponse. That method turns error statuses into typed
 * exceptions. On an expired token it refreshes credentials and replays the request once. The
 * recents link and the modified-since date come from the user setting store, and Get writes the
 * new date back to it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Json;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.API;
public class RecentItemsApiFacade : IRecentItemsApiFacade
{
    private readonly IHttpWrapper _httpWrapper;
    private readonly ICredentialsManager _credentialsManager;
    private readonly IUserSettingStore _userSettingStore;
    private readonly ILogger<RecentItemsApiFacade> _logger;
    
    /// <summary>
    /// Maps each status code that has its own exception type to a factory that builds that
    /// exception from the failed response; it is consulted after the unauthorized branch and before
    /// the generic gateway and 5xx handling.
    /// </summary>
    private readonly Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>> _knownErrorCodes;

    public RecentItemsApiFacade(IConfiguration configuration,
        IHttpWrapper httpWrapper, 
        ICredentialsManager credentialsManager, 
        IUserSettingStore userSettingStore, 
        ILogger<RecentItemsApiFacade> logger)
    {
        _httpWrapper = httpWrapper;
        // The shared wrapper is configured once here, so every later Get, Post and retry uses this
        // configuration.
        _httpWrapper.With(configuration);
        _credentialsManager = credentialsManager;
        _userSettingStore = userSettingStore;
        _logger = logger;

        _knownErrorCodes = SetupKnownExceptions();
    }

    /// <summary>
    /// Posts an empty body straight to the document's own link and counts only 201 Created as
    /// success. Any other non-error status is logged and gives false, while error statuses throw
    /// from ProcessRestOperationResponse before this check is reached.
    /// </summary>
    public bool AddToRecents(Uri documentSelfLink)
    {
        var recentItemsResponse = HttpPost(documentSelfLink, string.Empty);
        if (recentItemsResponse.StatusCode != HttpStatusCode.Created)
        {
            _logger.LogWarning("Register document view activity returned unexpected result: {StatusCode}", recentItemsResponse.StatusCode);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sends the document details to the user's recents link as a JSON body and returns the
    /// processed response; extension must not be null.
    /// </summary>
    public RestOperationResponse Post(Uri documentUri, string title, string contentType, string workspaceTitle, string extension)
    {
        var uri = _userSettingStore.Get().RecentItemsLink;

        // Every period is removed, so ".docx" is sent as "docx".
        var extensionWithoutPeriod = extension.Replace(".", string.Empty);

        // The anonymous object's property names become the JSON field names, and the document link
        // is carried as a self relation.
        var requestBody = new
        {
            relations = new[]
            {
                new
                {
                    rel = "self",
                    href = documentUri
                }
            },
            type = "document",
            title,
            contentType,
            workspaceTitle,
            fileExtension = extensionWithoutPeriod
        };

        var body = JsonHelper.Serialize(requestBody);

        return HttpPost(uri, body);
    }

    /// <summary>
    /// Reads the recent list changed since the stored date, then stores the date the response
    /// reports, so the next call asks only for newer changes.
    /// </summary>
    public ApiResponse<RecentListResponse> Get()
    {
        var user = _userSettingStore.Get();
        var since = user.RecentLastModifiedDate;
        var uri = user.RecentItemsLink;

        var apiResponse = new ApiResponse<RecentListResponse>(HttpGet(uri, since));

        // The stored date is replaced only after HttpGet returns without throwing, so a failed
        // read keeps the previous date for the next attempt.
        var lastModifiedDate = apiResponse.Response.LastModifiedDate;
        _userSettingStore.UpdateRecentModifiedSince(lastModifiedDate);

        return apiResponse;
    }

    private RestOperationResponse HttpGet(Uri location, DateTime? modifiedSinceDate)
    {
        // The first request is sent here; the delegate repeats it with the same location and date
        // and runs only if a credential refresh happens.
        var feedResponse = _httpWrapper.Get(location, RestService.Json, modifiedSinceDate);
        Func<RestOperationResponse> retryAction = () => _httpWrapper.Get(location, RestService.Json, modifiedSinceDate);
        return ProcessRestOperationResponse(feedResponse, false, retryAction);
    }

    private RestOperationResponse HttpPost(Uri uri, string body)
    {
        var recentItemsResponse = _httpWrapper.Post(uri, body);
        // The delegate reposts the same body, so a retry after a refresh sends an identical
        // request.
        Func<RestOperationResponse> retryAction = () => _httpWrapper.Post(uri, body);

        return ProcessRestOperationResponse(recentItemsResponse, false, retryAction);

    }

    /// <summary>
    /// Returns the response untouched when its status is not an error and otherwise throws.
    /// alreadyRefreshing is false on the first pass and true on the replay, which limits the
    /// refresh to one attempt. If the replay also gets 401, the unauthorized branch is skipped; 401
    /// is neither a known code nor in the 5xx range, so a VelnelorApiException is thrown.
    /// </summary>
    private RestOperationResponse ProcessRestOperationResponse(RestOperationResponse operation, bool alreadyRefreshing, Func<RestOperationResponse> retryAction)
    {
        _logger.LogDebug("Processing API response: StatusCode={StatusCode} Location={Location}", operation.StatusCode, operation.Location);

        if (operation.IsHttpStatusCodeAnError)
        {
            var code = operation.StatusCode;

            if (operation.IsUnauthorized && !alreadyRefreshing)
            {
                var authenticateHeader = operation.WWWAuthenticateHeader;
                // Only a header marking an expired token triggers a refresh; a 401 with any other
                // header, or none, becomes an authentication exception parsed from that header.
                if (IsTokenExpired(authenticateHeader))
                {
                    _logger.LogDebug("Authentication token expired: {AuthenticateHeader}", authenticateHeader);
                    _credentialsManager.RefreshCredentials();

                    // Retry original operation
                    _logger.LogDebug("Retrying previous API action after credential refresh");
                    // The replay's response goes through the same checks, so its errors map to the
                    // same exceptions.
                    return ProcessRestOperationResponse(retryAction(), true, retryAction);
                }
                throw new VelnelorAuthenticationException(VelnelorAuthenticationErrorResponse.Parse(authenticateHeader), operation.StatusCode);
            }

            // Known codes take priority over the range checks below; for example, 404 and 410 both
            // give VelnelorDeletedException.
            if (_knownErrorCodes.ContainsKey(code))
            {
                _logger.LogTrace("Handling known API error: {StatusCode}", code);
                throw _knownErrorCodes[code].Invoke(operation);
            }
            
            _logger.LogTrace("Handling unknown API error: {StatusCode}", code);
            
            // This is checked before the 5xx range so that 502 and 504 get the connection
            // exception, while 503, for instance, falls through to the server exception below.
            if (code == HttpStatusCode.BadGateway || code == HttpStatusCode.GatewayTimeout)
            {
                throw new TransientConnectionIssueException($"{(int)code} - {code} received from the server.");
            }

            if ((int)code >= 500 && (int)code < 600)
            {
                throw new TransientServerIssueException($"{(int)code} - {code} received from the server.");
            }

            // Any other error status, such as 400, ends here.
            throw new VelnelorApiException(operation.StatusCode);
        }

        return operation;
    }

    /// <summary>
    /// Gives false for a null, empty or whitespace header; otherwise it is a plain substring match
    /// on the token-expired marker.
    /// </summary>
    private bool IsTokenExpired(string wwwAuthenticateHeader)
    {
        return !string.IsNullOrWhiteSpace(wwwAuthenticateHeader) && wwwAuthenticateHeader.Contains("#TokenExpired");
    }

    /// <summary>
    /// Built once per instance. The 409 exception keeps the location and response text, and the 429
    /// exception carries the back-off header.
    /// </summary>
    private Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>> SetupKnownExceptions()
    { 
       return new Dictionary<HttpStatusCode, Func<RestOperationResponse, VelnelorExceptionBase>>
        {
            { HttpStatusCode.Conflict, ror => new VelnelorConflictException(ror.StatusCode, ror.Location, ror.ResponseText) },
            { HttpStatusCode.Forbidden, ror => new VelnelorPermissionException(ror.StatusCode) },
            { HttpStatusCode.NotFound, ror => new VelnelorDeletedException(ror.StatusCode) },
            { HttpStatusCode.Gone, ror => new VelnelorDeletedException(ror.StatusCode) },
            { HttpStatusCode.TooManyRequests, ror => new VelnelorApiSaturatedException(ror.StatusCode, ror.BackOffLimitHeader) }
        };
    }
}
