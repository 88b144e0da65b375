using System;

namespace Velnelor.Desktop.Common.Abstractions
{
    /// <summary>
    /// The OAuth2 tokens of the signed-in user and the time the access token expires.
    /// </summary>
    public class Credentials
    {
        public Credentials()
        {
        }

        public Credentials(string accessToken, DateTime expires, string refreshToken)
        {
            AccessToken = accessToken;
            Expires = expires;
            RefreshToken = refreshToken;
        }

        public string AccessToken { get; set; }
        public DateTime Expires { get; set; }
        public string RefreshToken { get; set; }
    }
}
