/*
 * General API error that only forwards its HTTP status code to the shared VelnelorExceptionBase.
 */
namespace Velnelor.Desktop.Client.Exceptions
{
    using System.Net;

    using Velnelor.Desktop.Common;

    public class VelnelorApiException : VelnelorExceptionBase
    {
        public VelnelorApiException(HttpStatusCode httpStatusCode)
            : base(httpStatusCode)
        {
        }
    }
}
