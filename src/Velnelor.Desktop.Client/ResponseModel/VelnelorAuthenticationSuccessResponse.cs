/*
 * Carries the refresh token, access token and expiry value from a successful sign-in.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class VelnelorAuthenticationSuccessResponse
    {
        public string refresh_token { get; set; }
        public string access_token { get; set; }
        public double expires_in { get; set; }
    }
}
