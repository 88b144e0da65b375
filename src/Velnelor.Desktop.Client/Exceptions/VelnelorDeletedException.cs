/*
 * Status-code-only error type, so callers can tell it apart from other VelnelorExceptionBase
 * errors by its type alone.
 */
namespace Velnelor.Desktop.Client.Exceptions
{
    using System.Net;

    using Velnelor.Desktop.Common;

    public class VelnelorDeletedException : VelnelorExceptionBase
    {
        public VelnelorDeletedException(HttpStatusCode httpStatusCode)
            : base(httpStatusCode)

        {
        }
    }
}
