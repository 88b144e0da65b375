/*
 * Authentication error holding the HTTP status code and, when a token-request error body is given,
 * that body's error URI type; ToDisplayMessage joins both into one line.
 */
namespace Velnelor.Desktop.Client.Exceptions
{
    using System.Net;

    using Velnelor.Desktop.Client.ResponseModel;
    using Velnelor.Desktop.Common;

    public class VelnelorAuthenticationException : VelnelorExceptionBase
    {

        public VelnelorAuthenticationException(VelnelorAuthenticationErrorResponse errorFromTokenRequest,HttpStatusCode httpStatusCode)
            : base(httpStatusCode)
        {
            // With a null error response ErrorURIType stays null, and string.Format writes nothing
            // after "ErrUri:".
            if (errorFromTokenRequest != null)
            {
                ErrorURIType = errorFromTokenRequest.ErrorUriType;
            }
        }

        public string ErrorURIType { get;set; }

        public override string ToDisplayMessage()
        {
            return string.Format("StatusCode:{0} ErrUri:{1}", HttpStatusCode, ErrorURIType);
        }    
    }
}
