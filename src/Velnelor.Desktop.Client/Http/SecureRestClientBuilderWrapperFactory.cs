/*
 * Produces one builder for each request HttpWrapper makes, so the settings the builder keeps in
 * fields start empty every time. The builder writes its user agent into the client's default
 * headers, so taking a separate client for each builder keeps those values from accumulating on
 * one shared instance.
 */
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Logging;

namespace Velnelor.Desktop.Client.Http
{
    /// <summary>
    /// Each builder gets a fresh client from the named "VelnelorApiClient" registration and shares
    /// the credentials store and logger.
    /// </summary>
    public class SecureRestClientBuilderWrapperFactory : ISecureRestClientBuilderWrapperFactory
    {
        private readonly ICredentialsStore _credentialsStore;
        private readonly IVelnelorDesktopLogger _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public SecureRestClientBuilderWrapperFactory(ICredentialsStore credentialsStore, IVelnelorDesktopLogger logger, IHttpClientFactory httpClientFactory)
        {
            _credentialsStore = credentialsStore;
            _logger = logger;
            _httpClientFactory = httpClientFactory;
        }

        public ISecureRestClientBuilderWrapper CreateRestClientBuilder()
        {
            var httpClient = _httpClientFactory.CreateClient("VelnelorApiClient");
            return new SecureRestClientBuilderWrapper(_credentialsStore, httpClient, _logger);
        }
    }
}
