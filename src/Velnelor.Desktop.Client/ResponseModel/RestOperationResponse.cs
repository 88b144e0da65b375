/*
 * Wraps the result of an HTTP call in one shape, whether it came from an HttpWebResponse, a
 * WebHeaderCollection or an HttpResponseMessage. Each constructor pulls the status and the
 * WWW-Authenticate, Location, Last-Modified and Retry-After values as strings, then hands them to
 * CreateInternal, which sets every derived property. All setters are private, so the object does
 * not change after construction. The body ends up in Response, and text bodies are also copied
 * into ResponseText.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class RestOperationResponse
    {
        public RestOperationResponse(HttpWebResponse wresp, string readToEnd)
        {
            this.CreateInternal   (wresp.StatusCode, wresp.Headers[HttpResponseHeader.WwwAuthenticate], wresp.Headers[HttpResponseHeader.Location], readToEnd, wresp.Headers[HttpResponseHeader.LastModified],wresp.Headers["Retry-After"]);
            this.ResponseText = readToEnd;
        }

        public RestOperationResponse(System.Net.HttpStatusCode statusCode, System.Net.WebHeaderCollection headers, string resultText)
        {
            this.CreateInternal(statusCode, headers[HttpResponseHeader.WwwAuthenticate], headers[HttpResponseHeader.Location], resultText, headers[HttpResponseHeader.LastModified], headers["Retry-After"]);
            this.ResponseText = resultText;
        }

        public RestOperationResponse(HttpResponseMessage response, String responseText)
        {
            var httpStatusCode = response.StatusCode;
            // Only the first WWW-Authenticate challenge and the first Retry-After value are kept;
            // a missing header leaves null, which CreateInternal skips.
            var wwwWwwAuthenticate = response.Headers.WwwAuthenticate?.FirstOrDefault()?.ToString();
            var locationHeader = response.Headers.Location?.ToString();
            // Last-Modified is turned into a string with DateTimeOffset.ToString and parsed back
            // by DateTime.Parse in CreateInternal; a null Content leaves LastModifiedDate null.
            var lastmodified = response.Content?.Headers.LastModified?.ToString();
            string rateLimitResetHeader = null;
            if (response.Headers.TryGetValues("Retry-After", out var retryValues))
            {
                rateLimitResetHeader = retryValues.FirstOrDefault();
            }

            this.CreateInternal(httpStatusCode, wwwWwwAuthenticate, locationHeader, responseText, lastmodified, rateLimitResetHeader);
            this.ResponseText = responseText;
        }

        /// <summary>
        /// The byte body goes into Response only, so ResponseText stays null for this constructor.
        /// </summary>
        public RestOperationResponse(HttpResponseMessage response, Byte[] responseBytes)
        {
            var httpStatusCode = response.StatusCode;
            var wwwWwwAuthenticate = response.Headers.WwwAuthenticate?.FirstOrDefault()?.ToString();
            var locationHeader = response.Headers.Location?.ToString();
            var lastmodified = response.Content?.Headers.LastModified?.ToString();
            string rateLimitResetHeader = null;
            if (response.Headers.TryGetValues("Retry-After", out var retryValues))
            {
                rateLimitResetHeader = retryValues.FirstOrDefault();
            }

            this.CreateInternal(httpStatusCode, wwwWwwAuthenticate, locationHeader, responseBytes, lastmodified, rateLimitResetHeader);
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string WWWAuthenticateHeader { get; private set; }
        public object Response { get; private set; }
        public Exception Error { get; private set; }
        public string Location { get; private set; }

        /// <summary>
        /// Any code from 400 up counts: 404 gives true and 302 gives false.
        /// </summary>
        public bool IsHttpStatusCodeAnError => ((Int32)StatusCode >= 400);

        public bool IsUnauthorized => this.StatusCode == HttpStatusCode.Unauthorized;

        /// <summary>
        /// ErrorFromHeader is non-null whenever a non-blank WWW-Authenticate header arrived, even
        /// if Parse found no anchor, so any such header makes HasError true.
        /// </summary>
        public bool HasError => ((this.Error != null) || this.ErrorFromHeader != null);

        public VelnelorAuthenticationErrorResponse ErrorFromHeader
        {
            get;
            private set;
        }

        public DateTime? LastModifiedDate
        {
            get;
            private set;
        }

        public string ResponseText { get; private set; }
        /// <summary>
        /// Stays 0 when no Retry-After value is present.
        /// </summary>
        public int BackOffLimitHeader { get; private set; }

        /// <summary>
        /// Shared by all four constructors. It fills the properties in sequence, and a throw from
        /// Int32.Parse or DateTime.Parse aborts construction.
        /// </summary>
        private void CreateInternal(System.Net.HttpStatusCode statusCode, string wwwwHeader, string location, Object repsonse, string lastmodified, string rateLimitResetHeader)
        {
            this.StatusCode = statusCode;
            this.WWWAuthenticateHeader = wwwwHeader;
            if (!String.IsNullOrWhiteSpace(this.WWWAuthenticateHeader))
            {
                this.ErrorFromHeader = VelnelorAuthenticationErrorResponse.Parse(wwwwHeader);
            }

            if(!string.IsNullOrWhiteSpace(rateLimitResetHeader))
            {
                // The delay-seconds form parses, for example "120" gives 120, and an HTTP-date
                // gives the seconds left until that time. Any other value throws, and so does the constructor.
                if (DateTimeOffset.TryParse(rateLimitResetHeader, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var retryAt) && !rateLimitResetHeader.Trim().All(Char.IsDigit))
                {
                    // Ceiling rounds a partial second up, so 90.2 seconds left gives 91, and
                    // Math.Max turns a date already past into 0.
                    this.BackOffLimitHeader = (int)Math.Max(0, Math.Ceiling((retryAt - DateTimeOffset.UtcNow).TotalSeconds));
                }
                else
                {
                    // An all-digit value always takes this branch, even if DateTimeOffset.TryParse
                    // accepted it.
                    this.BackOffLimitHeader = Int32.Parse(rateLimitResetHeader);
                }
            }

            this.Location = location;

            this.Response = repsonse;

            if (!String.IsNullOrWhiteSpace(lastmodified))
            {
                // A value DateTime.Parse cannot read throws here, so the header must hold a
                // parsable date whenever it is present.
                this.LastModifiedDate = DateTime.Parse(lastmodified);
            }
        }
    }
}
