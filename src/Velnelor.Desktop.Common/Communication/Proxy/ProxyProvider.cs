using System;
using System.Net;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Common.Communication.Proxy
{
    /// <summary>
    /// Helper class that determines Proxy level Configuration
    /// </summary>
    public class ProxyProvider : IProxyProvider
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<ProxyProvider>();

        /// <summary>
        /// Has a manual proxy server been set
        /// </summary>
        public string ManualAddressSetting { get; private set; } = string.Empty;
        /// <summary>
        /// Current Web Proxy settings
        /// </summary>
        public IWebProxy WebProxy { get; private set; }
        /// <summary>
        /// Is the current Proxy server using the machine default settings
        /// </summary>
        public bool IsSystemDefaultProxy { get; private set; }
        /// <summary>
        /// Is the current Proxy server using the default network credentials
        /// </summary>
        public bool IsUsingDefaultCredentials { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proxyInfoProvider"><see cref="IProxyInfoProvider"/></param>
        public ProxyProvider(IProxyInfoProvider proxyInfoProvider)
        {
            // Any failure while reading the proxy configuration is logged and swallowed, so
            // construction never throws; the properties then keep their defaults and WebProxy may
            // stay null.
            try
            {
                _log.LogDebug("Checking default proxy");
                if (proxyInfoProvider.DefaultProxy != null)
                {
                    _log.LogDebug("Setting Proxy Server");
                    WebProxy = proxyInfoProvider.DefaultProxy;
                    if (WebProxy != null)
                    {
                        GetValue(proxyInfoProvider);
                    }
                }
            }
            catch (Exception e)
            {
                _log.LogException(e);
            }
        }

        private void GetValue(IProxyInfoProvider proxyInfoProvider)
        {
            var credentialsName = WebProxy.Credentials != null
                ? WebProxy.Credentials.GetType().Name
                : string.Empty;

            // Default credentials are recognised by comparing runtime type names with
            // CredentialCache.DefaultCredentials, not by reference; no credentials gives an empty
            // name, which counts as not default.
            IsUsingDefaultCredentials = credentialsName == CredentialCache.DefaultCredentials.GetType().Name;

            var networkProxy = WebRequest.GetSystemWebProxy();
            var actionProxyUri = proxyInfoProvider.DefaultProxyUri;

            if (networkProxy != null)
            {
                // Check Windows default O/S proxy server address
                var systemDefaultProxy = networkProxy.GetProxy(new Uri(ProxyInfoProvider.VelnelorApiUrl));
                // The proxy counts as the system default only when the OS proxy chosen for the API
                // URL has the same absolute URI as the configured default proxy URI.
                IsSystemDefaultProxy = systemDefaultProxy.AbsoluteUri == actionProxyUri.AbsoluteUri;
            }

            // Without a system proxy, IsSystemDefaultProxy stays false, so the configured URI is
            // recorded as a manual address.
            if (!IsSystemDefaultProxy)
            {
                ManualAddressSetting = actionProxyUri.AbsoluteUri;
            }

            _log.LogWarning($"Proxy settings defaultCredentials:{IsUsingDefaultCredentials} name:{credentialsName} isSystemDefault:{IsSystemDefaultProxy} manual address:{ManualAddressSetting}");
        }
    }
}
