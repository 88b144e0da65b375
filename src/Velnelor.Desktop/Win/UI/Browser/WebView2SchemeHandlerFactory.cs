/*
 * Answers WebView2 custom-scheme requests by turning each URL into a response with a status code,
 * a content type and a body stream. HandleAsync reads the scheme from the URL text and routes the
 * request. Requests over http or https to the velnelor.local host are rewritten into local-scheme
 * URLs. Local-file and getfile URLs are read from disk, and local-scheme and service URLs are
 * fetched as streams from the injected IUIFacade. Missing resources become plain-text 404
 * responses and exceptions become plain-text 500 responses, so failures come back as responses
 * rather than as thrown errors.
 */
using System.IO;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.UI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.Browser;

/// <summary>
/// WebView2 Scheme Handler for velnelor:/ protocol and velnelor.local virtual host
/// Handles requests like https://velnelor.local/path/file.html and serves them from the resource package
/// </summary>
public class WebView2SchemeHandlerFactory : ISchemeHandler
{
    /// <summary>
    /// Supplies packaged resource streams and receives not-found reports from local-file requests.
    /// </summary>
    private readonly IUIFacade _facade;
    private readonly ILogger<WebView2SchemeHandlerFactory> _logger;

    public WebView2SchemeHandlerFactory(IUIFacade facade, ILogger<WebView2SchemeHandlerFactory> logger)
    {
        _facade = facade;
        _logger = logger;
    }

    public async Task<SchemeHandlerResponse> HandleAsync(SchemeHandlerRequest request)
    {
        try
        {
            // A local-file address (getfile:// and an escaped path) is no valid System.Uri, so the
            // scheme is read from the text.
            Uri.TryCreate(request.Url, UriKind.Absolute, out var uri);
            var scheme = request.Url.Split(':')[0].ToLowerInvariant();

            _logger.LogDebug("Processing WebView2 scheme request: {Scheme}://{Host}{Path}",
                scheme, uri?.Host, uri?.AbsolutePath);

            // Handle velnelor.local virtual host - serve files from resource pack
            // https://velnelor.local/path/file.html  resource/path/file.html
            if ((scheme == "https" || scheme == "http") && uri?.Host == "velnelor.local")
            {
                // Build velnelor:/ URL and reuse existing velnelor:/ handler
                string localUrl = $"{UIFacade.LocalSchemeProtocol}:/{uri.AbsolutePath}";
                var localRequest = new SchemeHandlerRequest
                {
                    Url = localUrl,
                    Method = request.Method,
                    Headers = request.Headers,
                    PostData = request.PostData
                };
                _logger.LogDebug("Converted virtual host request to: {LocalUrl}", localUrl);
                return await HandleLocalSchemeRequestAsync(localRequest);
            }

            if (scheme == UIFacade.LocalFileProtocol || scheme == "getfile")
            {
                return await HandleLocalFileRequestAsync(request);
            }
            else if (scheme == UIFacade.LocalSchemeProtocol)
            {
                return await HandleLocalSchemeRequestAsync(request);
            }
            else if (scheme == UIFacade.ServiceProtocol)
            {
                return await HandleServiceRequestAsync(request);
            }

            // A scheme that matches none of the branches above gets a 404, not an error.
            _logger.LogWarning("Unknown scheme in WebView2 request: {Scheme}", scheme);
            return CreateNotFoundResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling WebView2 scheme request: {Url}", request.Url);
            // The exception message is passed through to the page in the 500 body.
            return CreateErrorResponse(ex.Message);
        }
    }

    private async Task<SchemeHandlerResponse> HandleLocalFileRequestAsync(SchemeHandlerRequest request)
    {
        try
        {
            // Extract file path from the local file or getfile:// scheme
            string uriString = request.Url;

            // Decode URI if needed (WebView2 may encode Japanese chars, spaces, parentheses)
            uriString = Uri.UnescapeDataString(uriString);

            // The whole URL is unescaped before the prefix is stripped, so escaped slashes or
            // colons in the path are already plain when the steps below look for them.
            string filePath = uriString;

            // Remove scheme prefix
            string[] schemes = [$"{UIFacade.LocalFileProtocol}://", "getfile://"];
            foreach (var scheme in schemes)
            {
                if (filePath.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                {
                    filePath = filePath.Substring(scheme.Length);
                    // Only the first matching prefix is removed, and the comparison ignores case.
                    break;
                }
            }

            // Handle Unix/Mac style paths (local:///path/file.png)
            if (filePath.StartsWith("/"))
            {
                // Remove leading slashes for Windows path conversion
                filePath = filePath.TrimStart('/');
            }

            // Restore colon after drive letter (local://C/path/file.png)
            if (filePath.Length >= 2 && char.IsLetter(filePath[0]) && filePath[1] == '/')
            {
                // Convert C/path/file.png to C:/path/file.png
                filePath = filePath[0] + ":" + filePath.Substring(1);
            }
            
            // Convert forward slashes to backslashes for Windows
            filePath = filePath.Replace('/', '\\');

            _logger.LogTrace("Attempting to serve local file: {FilePath}", filePath);

            // A path that makes File.Exists throw is handled like a missing file, so it gives a
            // 404 rather than a 500.
            bool fileExists = false;
            try
            {
                fileExists = File.Exists(filePath);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error checking file existence: {FilePath}", filePath);
                fileExists = false;
            }

            if (!fileExists)
            {
                string notFoundMessage = $"Could not find local file: {filePath}";
                // The miss is reported to both the facade and the logger before the 404 is
                // returned.
                _facade.LogResourceHandlerException(notFoundMessage);
                _logger.LogWarning(notFoundMessage);
                return CreateNotFoundResponse();
            }

            // Determine MIME type
            string extension = Path.GetExtension(filePath);
            // Only a path with no extension falls back to ".png". An unrecognised extension still
            // maps to application/octet-stream in GetMimeTypeFromExtension.
            if (string.IsNullOrEmpty(extension))
                extension = ".png"; // Default for game assets

            string mimeType = GetMimeTypeFromExtension(extension);

            // Read file
            byte[] fileBytes = await File.ReadAllBytesAsync(filePath);
            
            _logger.LogTrace("Serving local file: {FilePath} ({Size} bytes, {MimeType})", 
                filePath, fileBytes.Length, mimeType);

            // The whole file has been read into memory and is wrapped in a new MemoryStream
            // positioned at its start.
            return new SchemeHandlerResponse
            {
                StatusCode = 200,
                ContentType = mimeType,
                Content = new MemoryStream(fileBytes)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error serving local file request: {Url}", request.Url);
            return CreateErrorResponse($"Error serving file: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs synchronously and wraps its result in a completed task. The facade resolves the URL to
    /// a stream, and null means not found.
    /// </summary>
    private Task<SchemeHandlerResponse> HandleLocalSchemeRequestAsync(SchemeHandlerRequest request)
    {
        try
        {
            _logger.LogTrace("Handling local scheme request: {Url}", request.Url);

            // Get resource stream from UIFacade
            var resourceStream = _facade.GetResourceStreamForUri(request.Url);
            if (resourceStream == null)
            {
                _logger.LogWarning("No resource found for URI: {Url}", request.Url);
                return Task.FromResult(CreateNotFoundResponse());
            }

            // Get MIME type using centralized method
            var mimeType = UIFacade.GetMimeType(request.Url);

            _logger.LogTrace("Serving local scheme resource: {Url} ({Size} bytes, {MimeType})", 
                request.Url, resourceStream.Length, mimeType);

            // The facade's stream goes into the response as it is. Its content type comes from
            // UIFacade.GetMimeType on the URL, not from GetMimeTypeFromExtension.
            return Task.FromResult(new SchemeHandlerResponse
            {
                StatusCode = 200,
                ContentType = mimeType,
                Content = resourceStream
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling local scheme request: {Url}", request.Url);
            return Task.FromResult(CreateErrorResponse($"Error handling local scheme: {ex.Message}"));
        }
    }

    /// <summary>
    /// Does the same lookup as HandleLocalSchemeRequestAsync, for service URLs, but without the
    /// trace line that reads the stream's Length.
    /// </summary>
    private Task<SchemeHandlerResponse> HandleServiceRequestAsync(SchemeHandlerRequest request)
    {
        try
        {
            _logger.LogTrace("Handling service request: {Url}", request.Url);

            // Get resource stream from UIFacade (same as local scheme but for service:// URLs)
            var resourceStream = _facade.GetResourceStreamForUri(request.Url);
            if (resourceStream == null)
            {
                _logger.LogWarning("No service resource found for URI: {Url}", request.Url);
                return Task.FromResult(CreateNotFoundResponse());
            }

            // Get MIME type using centralized method
            var mimeType = UIFacade.GetMimeType(request.Url);

            return Task.FromResult(new SchemeHandlerResponse
            {
                StatusCode = 200,
                ContentType = mimeType,
                Content = resourceStream
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling service request: {Url}", request.Url);
            return Task.FromResult(CreateErrorResponse($"Error handling service request: {ex.Message}"));
        }
    }

    /// <summary>
    /// Builds a new MemoryStream on each call, so no two responses share a read position.
    /// </summary>
    private SchemeHandlerResponse CreateNotFoundResponse()
    {
    
        // Production 404 Page
        return new SchemeHandlerResponse
        {
            StatusCode = 404,
            ContentType = "text/plain",
            Content = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("Not Found"))
        };
    }

    /// <summary>
    /// The body is "Internal Server Error: " followed by the given message, encoded as UTF-8 plain
    /// text.
    /// </summary>
    private SchemeHandlerResponse CreateErrorResponse(string errorMessage)
    {
        return new SchemeHandlerResponse
        {
            StatusCode = 500,
            ContentType = "text/plain",
            Content = new MemoryStream(System.Text.Encoding.UTF8.GetBytes($"Internal Server Error: {errorMessage}"))
        };
    }

    /// <summary>
    /// Expects the extension with its leading dot, as Path.GetExtension returns it. Lowercasing
    /// makes ".JPG" give "image/jpeg", and any value not listed gives application/octet-stream.
    /// </summary>
    private string GetMimeTypeFromExtension(string extension)
    {
        return extension.ToLowerInvariant() switch
        {
            ".html" or ".htm" => "text/html",
            ".css" => "text/css",
            ".js" => "application/javascript",
            ".json" => "application/json",
            ".png" => "image/png",
            ".jpeg" or ".jpg" => "image/jpeg",
            ".gif" => "image/gif",
            ".svg" => "image/svg+xml",
            ".ico" => "image/x-icon",
            ".woff" => "font/woff",
            ".woff2" => "font/woff2",
            ".ttf" => "font/ttf",
            ".eot" => "application/vnd.ms-fontobject",
            ".xml" => "application/xml",
            ".txt" => "text/plain",
            ".pdf" => "application/pdf",
            _ => "application/octet-stream"
        };
    }
}
