/*
 * Bus message built from an authentication exception, keeping only its error URI so subscribers
 * can ask whether the grant was revoked.
 */
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.ResponseModel;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class AuthenticationExceptionEvent : ITinyMessage
    {
        public AuthenticationExceptionEvent(VelnelorAuthenticationException authException)
        {
            // A null exception leaves AuthErrorUri null, and WasGrantRevoked then passes null to
            // the revoked-grant check.
            if (authException != null)
            {
                AuthErrorUri = authException.ErrorURIType;
            }
        }

        public object Sender { get; private set; }

        public bool WasGrantRevoked
        {
            get
            {
                return VelnelorAuthenticationErrorResponse.IsErrorUriRevokedGrant(AuthErrorUri);
            }
        }

        private string AuthErrorUri { get; set; }
    }
}
