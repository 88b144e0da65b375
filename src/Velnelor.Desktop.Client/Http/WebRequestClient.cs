/*
 * Uploads one file as a multipart/form-data POST through HttpWebRequest. GetResponseStream
 * configures the request and computes the exact body length up front. It then writes the opening
 * boundary, a part header naming the file and content type, the file in 4096-byte blocks and the
 * closing boundary. The response body is read as text and returned for both success and HTTP error
 * statuses, while failures without a response are rethrown for HttpWrapper to map.
 */
using System.Net;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Client.Http
{
    public class WebRequestClient : IWebRequestClient, IDisposable
    {
        /// <summary>
        /// Filled with the file's name and the caller's content type, then UTF-8 encoded, so a
        /// non-ASCII file name adds more bytes than characters to the length.
        /// </summary>
        private const string HeaderTemplate = "Content-Disposition: form-data; name=\"content\"; filename=\"{0}\"\r\nContent-Type: {1}\r\n\r\n";

        private readonly ICredentialsStore _credentialsStore;
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<WebRequestClient>();

        public WebRequestClient(ICredentialsStore credentialsStore)
        {
            _credentialsStore = credentialsStore;
        }

        /// <summary>
        /// Milliseconds, applied to both Timeout and ReadWriteTimeout; zero or less leaves
        /// HttpWebRequest's defaults.
        /// </summary>
        public int ClientTimeout { get; set; }
        public string UserAgent { get; set; }
        public IProxyProvider ProxyProvider { get; set; }

        #region IWebRequestClient Support

        
        public RestOperationResponse GetResponseStream(string filePath, Uri contentLinkUri, string contentType)
        {
            var boundary = "---------------------------" + DateTime.UtcNow.Ticks.ToString("x");

            var beginBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            // With a boundary of B characters the opening marker is B + 4 bytes and the closing
            // one B + 8, counting the dashes and CRLFs.
            var endBoundary = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            _log.LogInformation(string.Format("{2}: {0} Type:{1} StreamFrom:{3}", contentLinkUri, contentType, "Post", filePath));
            var httpWebRequest = GetConfiguredHttpWebRequest(contentLinkUri, boundary);
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var fileName = Path.GetFileName(filePath);
                var header = string.Format(HeaderTemplate, fileName, contentType);
                var headerBytes = System.Text.Encoding.UTF8.GetBytes(header);
                // Content-Length must equal the bytes written below. Example: B = 42, a 120-byte
                // part header and a 1000-byte file give 120 + 46 + 1000 + 50 = 1216. The file is
                // opened with FileShare.ReadWrite, so it must keep its size until the copy ends.
                httpWebRequest.ContentLength = headerBytes.Length + beginBoundary.Length + fileStream.Length + endBoundary.Length;
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(beginBoundary, 0, beginBoundary.Length);
                    stream.Write(headerBytes, 0, headerBytes.Length);

                    const int blockSize = 4096;
                    var buffer = new byte[blockSize];
                    int bytesRead;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                        stream.Flush();
                    }

                    stream.Write(endBoundary, 0, endBoundary.Length);
                    stream.Flush();
                    stream.Close();
                }

                fileStream.Close();
            }

            try
            {
                // Reached only when GetResponse does not throw, that is for statuses
                // HttpWebRequest treats as success.
                using (var errorResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var responseText = GetResponseString(errorResponse);
                    _log.LogDebug(string.Format("{1}-Result: StatusCode:{0} of stream:{2}", errorResponse.StatusCode, "Post", filePath));
                    return new RestOperationResponse(errorResponse, responseText);
                }
            }
            catch (WebException webEx)
            {
                _log.LogWarning("WebException during file upload: " + webEx.Message);
                // HttpWebRequest throws for error statuses; when the exception carries the
                // server's response, its body is read and returned, so callers see the status
                // rather than an exception.
                var errorResponse = webEx.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    var errorText = GetResponseString(errorResponse);
                    return new RestOperationResponse(errorResponse, errorText);
                }
                // No response means the request failed before the server answered; HttpWrapper
                // turns such non-protocol WebExceptions into TransientConnectionIssueException.
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string when the response has no stream; StreamReader detects a
        /// byte-order mark and otherwise decodes as UTF-8.
        /// </summary>
        private static string GetResponseString(WebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            {
                var responseText = string.Empty;
                if (responseStream != null)
                {
                    using (var reader = new StreamReader(responseStream))
                    {
                        responseText = reader.ReadToEnd();
                        reader.Close();
                    }

                    responseStream.Close();
                }

                return responseText;
            }
        }

        private HttpWebRequest GetConfiguredHttpWebRequest(Uri contentLinkUri, string boundary)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(contentLinkUri.ToString());
            httpWebRequest.ContentType = $"multipart/form-data; boundary={boundary}";
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = false;
            httpWebRequest.ProtocolVersion = HttpVersion.Version10;
            httpWebRequest.UserAgent = UserAgent;

            if (ClientTimeout > 0)
            {
                httpWebRequest.Timeout = ClientTimeout;
                httpWebRequest.ReadWriteTimeout = ClientTimeout;
            }

            if (ProxyProvider != null)
            {
                httpWebRequest.Proxy = ProxyProvider.WebProxy;
            }

            // Unlike the REST builder there is no opt-out or empty-token check: the Authorization
            // header is always added, so the store must return credentials.
            var credentials = _credentialsStore.GetStoredCredentials();
            httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, $"OAuth2 {credentials.AccessToken}");
            return httpWebRequest;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Holds no resources of its own; the file and request streams are closed inside
        /// GetResponseStream.
        /// </summary>
        public void Dispose()
        {
            // Nothing to do
        }

        #endregion
    }
}
