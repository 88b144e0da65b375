/*
 * Gives each upload its own WebRequestClient over the shared credentials store, which the client
 * reads when building the request; timeout, user agent and proxy stay at their defaults.
 */
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Client.Http
{
    public class WebRequestBuilderWrapperFactory : IWebRequestBuilderWrapperFactory
    {
        private readonly ICredentialsStore _credentialsStore;

        public WebRequestBuilderWrapperFactory(ICredentialsStore credentialsStore)
        {
            _credentialsStore = credentialsStore;
        }

        public IWebRequestClient CreateWebRequestForStreamUpload()
        {
            return new WebRequestClient(_credentialsStore);
        }
    }
}
