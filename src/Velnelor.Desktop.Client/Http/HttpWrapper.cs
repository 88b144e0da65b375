/*
 * Gives callers blocking GET, POST, DELETE, file-download and file-upload calls by running private
 * async versions to completion. API calls funnel into GetApiResponseAsync. It takes a fresh
 * builder from the factory, applies the timeout and user agent captured by With, Accept and
 * content headers, the optional OAuth opt-out, If-Modified-Since and custom headers, then sends
 * the verb. GetFileAsync reuses that path with the file timeout and writes OK bodies to disk,
 * while PostFileAsync goes through the separate stream-upload client. HTTP error statuses come
 * back as responses, and socket-level failures become TransientConnectionIssueException. With must
 * run before any API or download request.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Client.Http;

public class HttpWrapper : IHttpWrapper
{
    /// <summary>
    /// Used as the Content-Type for request bodies when a caller gives none; only the
    /// three-argument Post overload replaces it.
    /// </summary>
    public const string VelnelorContentType = "application/vnd.velnelor.data+json";
    private readonly ISecureRestClientBuilderWrapperFactory _secureRestClientBuilderWrapperFactory;
    private readonly IWebRequestBuilderWrapperFactory _webRequestBuilderWrapperFactory;
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private string _userAgent;
    /// <summary>
    /// In milliseconds, because the builder turns it into a cancellation timeout; zero or less
    /// sends with no timeout there.
    /// </summary>
    private int _clientTimeout;
    /// <summary>
    /// Read only by GetFileAsync; uploads through PostFileAsync do not use it.
    /// </summary>
    private int _clientTimeoutForGetFile;
    /// <summary>
    /// Null until With is called; GetApiResponseAsync checks it as the sign that setup has
    /// happened.
    /// </summary>
    private IConfiguration _configuration;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<HttpWrapper>();
    /// <summary>
    /// AsyncLocal makes the OAuth opt-out follow the logical call flow. WithoutOAuth and WithOAuth
    /// are plain methods, so the value they set stays visible to later requests in the same flow
    /// and to tasks it starts, without reaching flows on other threads.
    /// </summary>
    private readonly AsyncLocal<bool> _withoutOAuthAsync = new AsyncLocal<bool>();

    public HttpWrapper(ISecureRestClientBuilderWrapperFactory secureRestClientBuilderWrapperFactory,
        IWebRequestBuilderWrapperFactory webRequestBuilderWrapperFactory,
        IFileSystemWrapper fileSystemWrapper)
    {
        _secureRestClientBuilderWrapperFactory = secureRestClientBuilderWrapperFactory;
        _webRequestBuilderWrapperFactory = webRequestBuilderWrapperFactory;
        _fileSystemWrapper = fileSystemWrapper;
    }

    /// <summary>
    /// Lasts for this flow until WithOAuth is called; PostFile is unaffected, since its upload
    /// client always sends the stored token.
    /// </summary>
    public void WithoutOAuth()
    {
        _withoutOAuthAsync.Value = true;
    }

    public void WithOAuth()
    {
        _withoutOAuthAsync.Value = false;
    }

    public void With(IConfiguration configuration)
    {
        _userAgent = configuration.UserAgent;
        _clientTimeout = configuration.ClientTimeout;
        _clientTimeoutForGetFile = configuration.ClientTimeoutForUploadDownloadOfFile;
        _configuration = configuration;
    }

    /// <summary>
    /// The sync methods block on the async versions; every await below uses ConfigureAwait(false),
    /// so continuations do not need to resume on the blocked caller's synchronization context.
    /// </summary>
    public RestOperationResponse Post(Uri location, string body)
    {
        return PostAsync(location, body).GetAwaiter().GetResult();
    }

    public RestOperationResponse Delete(Uri deleteUri)
    {
        return DeleteAsync(deleteUri).GetAwaiter().GetResult();
    }

    public RestOperationResponse Get(Uri location, string customServiceType)
    {
        return GetAsync(location, customServiceType).GetAwaiter().GetResult();
    }

    public RestOperationResponse Post(Uri location, string body, string contentType)
    {
        return PostAsync(location, body, contentType).GetAwaiter().GetResult();
    }

    public RestOperationResponse Get(Uri location, RestService serviceType, DateTime? modifiedSinceDate = null)
    {
        return GetAsync(location, serviceType, modifiedSinceDate).GetAwaiter().GetResult();
    }

    public RestOperationResponse GetFile(Uri contentUri, string outputFileName, string contentTypeOverride = "",
        DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General)
    {
        return GetFileAsync(contentUri, outputFileName, contentTypeOverride, lastModified, reason).GetAwaiter().GetResult();
    }

    public RestOperationResponse PostFile(Uri uploadLink, string filePath, string contentType)
    {
        return PostFileAsync(uploadLink, filePath, contentType).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Make an http POST request and return the response.
    /// </summary>
    private async Task<RestOperationResponse> PostAsync(Uri location, string body)
    {
        return await GetApiResponseAsync(location, HttpVerb.POST, _clientTimeout, body).ConfigureAwait(false);
    }

    /// <summary>
    /// Make an http DELETE request and return the response.
    /// </summary>
    private async Task<RestOperationResponse> DeleteAsync(Uri deleteUri)
    {
        return await GetApiResponseAsync(deleteUri, HttpVerb.DELETE, _clientTimeout).ConfigureAwait(false);
    }

    /// <summary>
    /// Make an http GET request and return the response.
    /// </summary>
    private async Task<RestOperationResponse> GetAsync(Uri location, string customServiceType)
    {
        return await GetApiResponseAsync(location, HttpVerb.GET, _clientTimeout,
            customServiceType: customServiceType).ConfigureAwait(false);
    }

    /// <summary>
    /// Make an async http POST request with specified ContentType header
    /// </summary>
    private async Task<RestOperationResponse> PostAsync(Uri location, string body, string contentType)
    {
        return await GetApiResponseAsync(location, HttpVerb.POST, _clientTimeout, body, contentType).ConfigureAwait(false);
    }

    /// <summary>
    /// Get http response relative to the endpoint
    /// </summary>
    /// <param name="location">full location uri</param>
    /// <param name="modifiedSinceDate">only return the data if it has been changed since this date</param>
    private async Task<RestOperationResponse> GetAsync(Uri location, RestService serviceType, DateTime? modifiedSinceDate = null)
    {
        return await GetApiResponseAsync(location, HttpVerb.GET, _clientTimeout, serviceType: serviceType,
            modifiedSinceDate: modifiedSinceDate).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the file timeout and writes the body to outputFileName only on OK. Any other status,
    /// such as 304 when lastModified is given and the resource is unchanged, is returned without
    /// touching the file.
    /// </summary>
    private async Task<RestOperationResponse> GetFileAsync(Uri contentUri, string outputFileName, string contentTypeOverride = "", DateTime? lastModified = null, DownloadReasonTypes reason = DownloadReasonTypes.General)
    {
        try
        {
            var customHeaders = new Dictionary<string, string>();
            // The reason header is sent only for non-General reasons, so a General download
            // carries no X-Velnelor-Download-Reason header.
            if(reason != DownloadReasonTypes.General)
            { 
                customHeaders.Add("X-Velnelor-Download-Reason", reason.ToString());
            }

            RestOperationResponse httpResponse;
            // A non-empty override switches to text mode, so the body is read as a string and
            // re-encoded as UTF-8 when written.
            if (!string.IsNullOrEmpty(contentTypeOverride))
            {
                httpResponse = await GetAsync(contentUri, RestService.Text, _clientTimeoutForGetFile, lastModified, contentTypeOverride, customHeaders).ConfigureAwait(false);
            }
            else
            {
                httpResponse = await GetAsync(contentUri, RestService.Binary, _clientTimeoutForGetFile, lastModified, "", customHeaders).ConfigureAwait(false);
            }

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                // The type of Response follows the mode chosen above: bytes for Binary, a string
                // otherwise; a response of any other type writes nothing but is still returned.
                if (httpResponse.Response is byte[] responseBytes)
                {
                    _fileSystemWrapper.WriteAllBytes(outputFileName, responseBytes);
                }
                else if (httpResponse.Response is string responseString)
                {
                    var bytes = Encoding.UTF8.GetBytes(responseString);
                    _fileSystemWrapper.WriteAllBytes(outputFileName, bytes);
                }
            }


            return httpResponse;
        }
        catch (WebException ex)
        {
            return ProcessWebException(ex);
        }
        catch (IOException ioex)
        {
            // Only socket-level causes count as transient here; other IO errors, such as failing
            // to write the output file, propagate unchanged.
            if (ioex.InnerException is SocketException)
                throw new TransientConnectionIssueException(ioex.Message, ioex.InnerException);

            throw;
        }
    }

    /// <summary>
    /// Not async: the upload runs on the calling thread and is wrapped in a completed task, so
    /// exceptions reach PostFile directly. The stream-upload client is used instead of the REST
    /// builder, so With's timeout and user agent are not applied.
    /// </summary>
    private Task<RestOperationResponse> PostFileAsync(Uri uploadLink, string filePath, string contentType)
    {
        try
        {
            return Task.FromResult(_webRequestBuilderWrapperFactory.CreateWebRequestForStreamUpload().GetResponseStream(filePath, uploadLink, contentType));
        }
        catch (WebException ex)
        {
            return Task.FromResult(ProcessWebException(ex));
        }
        catch (IOException ioex)
        {
            if (ioex.InnerException is SocketException)
                throw new TransientConnectionIssueException(ioex.Message, ioex.InnerException);

            throw;
        }
    }

    /// <summary>
    /// ProtocolError means the server answered with an error status; that response is wrapped with
    /// an empty body text. If Response is not an HttpWebResponse, the wrapped response is null.
    /// </summary>
    private static RestOperationResponse ProcessWebException(WebException we)
    {
        // Since connection errors and DNS failures both fall under WebException umbrella, we need to 
        // map the connection failures to a Transient connection issue to give users a friendly message
        var message = $"WebException occurred while making an API request - {we.Status}";
        if (we.Status != WebExceptionStatus.ProtocolError)
        {
            throw new TransientConnectionIssueException(message, we);
        }

        return new RestOperationResponse(we.Response as HttpWebResponse, string.Empty);
    }

    /// <summary>
    /// Walks the whole InnerException chain, so a SocketException wrapped two levels deep, for
    /// example inside an HttpRequestException inside another exception, still counts.
    /// </summary>
    private static bool IsConnectivityException(Exception ex)
    {
        for (var e = ex; e != null; e = e.InnerException)
            if (e is SocketException) return true;
        return false;
    }

    private async Task<RestOperationResponse> GetAsync(Uri location, RestService serviceType, int clientTimeout, DateTime? modifiedSinceDate = null, string contentTypeOverride = "", Dictionary<string, string> customHeader=null)
    {
        return await GetApiResponseAsync(location, HttpVerb.GET, clientTimeout, serviceType: serviceType,
            modifiedSinceDate: modifiedSinceDate, customHeaders: customHeader).ConfigureAwait(false);
    }

    private async Task<RestOperationResponse> GetApiResponseAsync(
        Uri location,
        HttpVerb verb,
        int clientTimeout,
        string body = "",
        string contentType = VelnelorContentType,
        bool alreadyRefreshed = false,
        RestService serviceType = RestService.Json,
        DateTime? modifiedSinceDate = null,
        string customServiceType = null,
        Dictionary<string, string> customHeaders = null)
    {
        if (_configuration == null) throw new ArgumentException("Cannot call web before call is made With(config)");

        //Default the Rest Service Client Builder
        var webRequest = _secureRestClientBuilderWrapperFactory.CreateRestClientBuilder().WithUri(location.ToString())
            .WithUserAgent(_userAgent)
            .WithTimeout(clientTimeout);
        
        //Determine whether We are using custom service type
        if (!string.IsNullOrEmpty(customServiceType))
        {
            // support custom service content type
            webRequest = webRequest.WithCustomAcceptHeader(customServiceType);
        }
        else
        {
            // Skipped when a custom type is given; the builder then keeps its default service
            // type, whose Accept value it always sends, alongside the custom value.
            webRequest = webRequest.WithAcceptHeaderFor(serviceType);
        }
        
        //Add body and content type if there is a body
        if (!string.IsNullOrEmpty(body))
        {
            // Content type goes out only with a body, so a bodiless POST sends no Content-Type
            // header.
            webRequest = webRequest.WithBody(body).WithContentType(contentType);
        }

        //Configure if to authenticate
        if (_withoutOAuthAsync.Value)
        {
            // The builder adds the stored token by default; this is the only path here that turns
            // it off.
            webRequest = webRequest.WithoutOAuthToken();
        }

        //Should we use a proxy
        if (webRequest.ProxyProvider != null)
        {
            webRequest = webRequest.WithProxy(webRequest.ProxyProvider);
        }

        //Only return the data if modified since the date (otherwise HTTP 304)
        if (modifiedSinceDate.HasValue)
        {
            webRequest = webRequest.WithIfModifiedSince(modifiedSinceDate);
        }

        if (customHeaders != null && customHeaders.Count > 0)
        {
            webRequest = webRequest.WithCustomHeader(customHeaders);
        }
            
        try
        {
            // Build returns the builder itself. The dynamic result is cast back to the concrete
            // SecureRestClientBuilderWrapper, so the factory must produce that class or the cast
            // throws InvalidCastException, which neither catch handles.
            dynamic builtRequest = webRequest.Build();
            // Any verb other than GET, POST or DELETE throws NotImplementedException, which also
            // escapes both catches below.
            return verb switch
            {
                HttpVerb.GET => await ((SecureRestClientBuilderWrapper)builtRequest).GetAsync().ConfigureAwait(false),
                HttpVerb.POST => await ((SecureRestClientBuilderWrapper)builtRequest).PostAsync().ConfigureAwait(false),
                HttpVerb.DELETE => await ((SecureRestClientBuilderWrapper)builtRequest).DeleteAsync().ConfigureAwait(false),
                _ => throw new NotImplementedException("Only GET/POST/DELETE implemented")
            };
        }
        catch (WebException ex)
        {
            return ProcessWebException(ex);
        }
        catch (Exception ex) when (IsConnectivityException(ex))
        {
            // The filter lets other failures, including timeout cancellations from the builder,
            // propagate unchanged with their original stack.
            throw new TransientConnectionIssueException(ex.Message, ex);
        }
    }
}
