using System.Net;
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Client.Exceptions
{
    /// <summary>
    /// Signals that the service asked the client to wait before retrying, with the delay in
    /// seconds.
    /// </summary>
    public class VelnelorApiSaturatedException : VelnelorExceptionBase
    {
        public VelnelorApiSaturatedException(HttpStatusCode httpStatusCode, int backOffDelaySeconds) : base(httpStatusCode)
        {
            BackOffDelaySeconds = backOffDelaySeconds;
        }

        /// <summary>
        /// This constructor is created for convenience - so that the constructor can initialize itself to the appropriate
        /// HttpStatusCode type, and can parse the string to an int
        /// </summary>
        public VelnelorApiSaturatedException(int httpStatusCode, string backOffDelaySeconds) : this((HttpStatusCode) httpStatusCode, int.Parse(backOffDelaySeconds))
        {
        }

        // Number of seconds to back off
        public int BackOffDelaySeconds { get; set; }
    }
}
