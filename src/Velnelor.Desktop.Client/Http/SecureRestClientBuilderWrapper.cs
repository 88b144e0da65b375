/*
 * A fluent request builder over HttpClient. Each With method stores one setting and returns the
 * same instance, and GetAsync, PostAsync or DeleteAsync turn the stored settings into one
 * HttpRequestMessage and send it. SetHeaders adds headers in a fixed order: service-type Accept,
 * custom Accept, If-Modified-Since, typed headers, custom headers, then the stored OAuth2 token
 * unless disabled. The body is read as bytes for the Binary service type and as a string
 * otherwise, then paired with the HttpResponseMessage. Settings stay in fields, so reusing an
 * instance repeats them.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Common.Logging;

namespace Velnelor.Desktop.Client.Http;

public class SecureRestClientBuilderWrapper : ISecureRestClientBuilderWrapper
{
    private readonly ICredentialsStore _credentialsStore;
    private readonly HttpClient _httpClient;
    private readonly IVelnelorDesktopLogger _logger;

    private string _uri;
    private string _body;
    private string _contentType;
    private RestService _restServiceType;
    private int _timeout;
    private DateTime? _modifiedSince;
    private string _customAcceptHeader;
    private Dictionary<HttpRequestHeader, string> _headers;
    private Dictionary<string, string> _customHeaders;
    /// <summary>
    /// On by default; only WithoutOAuthToken clears it, and nothing sets it back.
    /// </summary>
    private bool _withOAuthToken = true;

    public SecureRestClientBuilderWrapper(ICredentialsStore credentialsStore, HttpClient httpClient, IVelnelorDesktopLogger logger)
    {
        _credentialsStore = credentialsStore;
        _httpClient = httpClient;
        _logger = logger;
    }

    public IProxyProvider ProxyProvider { get; private set; }

    public ISecureRestClientBuilderWrapper WithUri(string requestUri)
    {
        _uri = requestUri;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithUserAgent(string userAgent)
    {
        // Adds to the HttpClient's DefaultRequestHeaders, so the value applies to every request
        // sent through that client, not only this builder's; ParseAdd throws FormatException on a
        // malformed value.
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
        return this;
    }

    public ISecureRestClientBuilderWrapper WithBody(string body)
    {
        _body = body;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithContentType(string contentType)
    {
        _contentType = contentType;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithAcceptHeaderFor(RestService serviceType)
    {
        _restServiceType = serviceType;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithCustomAcceptHeader(string customAcceptHeader)
    {
        _customAcceptHeader = customAcceptHeader;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithoutOAuthToken()
    {
        _withOAuthToken = false;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithTimeout(int timeout)
    {
        _timeout = timeout;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithProxy(IProxyProvider proxyProvider)
    {
        ProxyProvider = proxyProvider;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithIfModifiedSince(DateTime? modifiedSinceDate)
    {
        _modifiedSince = modifiedSinceDate;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithHeaders(Dictionary<HttpRequestHeader, string> headers)
    {
        _headers = headers;
        return this;
    }

    public ISecureRestClientBuilderWrapper WithCustomHeader(Dictionary<string, string> customHeaders)
    {
        _customHeaders = customHeaders;
        return this;
    }

    public async Task<RestOperationResponse> GetAsync()
    {
        return await ExecuteRequestAsync(HttpMethod.Get).ConfigureAwait(false);
    }

    public async Task<RestOperationResponse> PostAsync()
    {
        return await ExecuteRequestAsync(HttpMethod.Post).ConfigureAwait(false);
    }

    public async Task<RestOperationResponse> DeleteAsync()
    {
        return await ExecuteRequestAsync(HttpMethod.Delete).ConfigureAwait(false);
    }

    /// <summary>
    /// A stored body is attached only for POST or PUT, so GET and DELETE send none; with no content
    /// type it is labelled application/json.
    /// </summary>
    private async Task<RestOperationResponse> ExecuteRequestAsync(HttpMethod method)
    {
        var request = new HttpRequestMessage(method, _uri);
        try
        {
            SetHeaders(request);
            if (!string.IsNullOrEmpty(_body))
            {
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    request.Content = new StringContent(_body, Encoding.UTF8, _contentType ?? "application/json");
                }
            }

            HttpResponseMessage response;
            if (_timeout > 0)
            {
                // SendAsync without a completion option buffers the whole response body before
                // returning, so this timeout covers the download as well as the headers.
                using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(_timeout));
                response = await _httpClient.SendAsync(request, cts.Token).ConfigureAwait(false);
            }
            else
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            }

            // Binary reads raw bytes; every other service type reads a string.
            if (_restServiceType == RestService.Binary)
            {
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return new RestOperationResponse(response, bytes);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new RestOperationResponse(response, content);
        }
        finally
        {
            // Disposing the request also disposes its StringContent; the response is handed on
            // inside RestOperationResponse.
            request?.Dispose();
        }
    }

    private void SetHeaders(HttpRequestMessage request)
    {
        var acceptHeader = GetAcceptHeaderForServiceType();
        if (!string.IsNullOrEmpty(acceptHeader))
        {
            request.Headers.Accept.ParseAdd(acceptHeader);
        }

        if (!string.IsNullOrEmpty(_customAcceptHeader))
        {
            request.Headers.Accept.ParseAdd(_customAcceptHeader);
        }

        if (_modifiedSince.HasValue)
        {
            request.Headers.IfModifiedSince = _modifiedSince.Value;
        }

        if (_headers != null)
        {
            foreach (var kvp in _headers)
            {
                // AuthenticationHeaderValue.Parse throws FormatException on a malformed value, so
                // a bad Authorization entry stops the request before it is sent.
                if (kvp.Key == HttpRequestHeader.Authorization)
                {
                   request.Headers.Authorization = AuthenticationHeaderValue.Parse(kvp.Value);
                }
                else
                {
                    // TryAddWithoutValidation returns false for content headers such as
                    // Content-Type on request headers; the result is ignored, so those entries are
                    // not sent.
                    request.Headers.TryAddWithoutValidation(GetHeaderName(kvp.Key), kvp.Value);
                }
            }
        }

        if (_customHeaders != null)
        {
            foreach (var kvp in _customHeaders)
            {
                request.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
            }
        }

        // Credentials are read at send time, so a token stored after the builder was set up is
        // still used; no header is added when credentials are null or the token empty.
        if (_withOAuthToken && _credentialsStore != null)
        {
            var credentials = _credentialsStore.GetStoredCredentials();
            if (credentials != null && !string.IsNullOrEmpty(credentials.AccessToken))
            {
                request.Headers.TryAddWithoutValidation("Authorization", $"OAuth2 {credentials.AccessToken}");
            }
        }
    }

    /// <summary>
    /// Puts a hyphen before each capital after the first: ContentType becomes Content-Type,
    /// IfModifiedSince becomes If-Modified-Since.
    /// </summary>
    private static string GetHeaderName(HttpRequestHeader header)
    {
        var name = header.ToString();
        var sb = new StringBuilder();
        for (var i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]))
            {
                sb.Append('-');
            }

            sb.Append(name[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Every branch, including the fallback, gives a non-empty value, so SetHeaders always sends a
    /// service-type Accept value; unmatched types fall back to JSON.
    /// </summary>
    private string GetAcceptHeaderForServiceType()
    {
        return _restServiceType switch
        {
            RestService.Text => "text/plain",
            RestService.Json => "application/json",
            RestService.Xml => "application/xml",
            RestService.Binary => "application/octet-stream",
            _ => "application/json"
        };
    }

    public object Build()
    {
        return this;
    }
}
