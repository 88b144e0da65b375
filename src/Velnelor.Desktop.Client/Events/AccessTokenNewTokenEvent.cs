/*
 * A TinyMessenger message that carries a newly issued access token, passed to the generic base as
 * content and also kept in its own field behind AccessToken.
 */
namespace Velnelor.Desktop.Client.Events
{
    using TinyMessenger;

    public class AccessTokenNewTokenEvent : GenericTinyMessage<string>
    {
        private readonly string _accessToken;

        public AccessTokenNewTokenEvent(object sender, string accessToken) : base(sender, accessToken)
        {
            _accessToken = accessToken;
        }

        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
        }
    }
}
