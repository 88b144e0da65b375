using System;
using System.Net;

namespace Velnelor.Desktop.Common
{
    /// <summary>
    /// Base of the errors the Velnelor server answers with, carrying its HTTP status.
    /// </summary>
    public abstract class VelnelorExceptionBase : Exception
    {
        protected VelnelorExceptionBase(HttpStatusCode httpStatusCode)
            : base($"The Velnelor server answered {(int)httpStatusCode} {httpStatusCode}")
        {
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; }

        public virtual string ToDisplayMessage()
        {
            return $"StatusCode:{HttpStatusCode}";
        }
    }
}
