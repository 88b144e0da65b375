namespace Velnelor.Desktop.Client.Exceptions
{
    using System.Net;

    using Velnelor.Desktop.Common;

    /// <summary>
    /// Carries the conflicting resource's Location and any response text alongside the status code.
    /// </summary>
    public class VelnelorConflictException : VelnelorExceptionBase
    {
        public VelnelorConflictException(HttpStatusCode httpStatusCode, string location, string responseText)
            : base(httpStatusCode)
        {
            // Both values are stored as given and may be null.
            Location = location;
            ResponseText = responseText;
        }

        public string Location { get; private set; }

        /// <summary>
        /// The text of the response, that might explain the nature of the conflict, if one was provided
        /// </summary>
        public string ResponseText { get; private set; }
    }
}
