using System;
using System.Net;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Common.Communication.Proxy
{
  /// <summary>
  /// http://www.programmerinterview.com/index.php/c-cplusplus/c-get-default-proxy/
  /// </summary>
  public class ProxyInfoProvider : IProxyInfoProvider
  {
    /// <summary>
    /// This is static and replaced by every new instance, so the most recent domain applies to all
    /// instances.
    /// </summary>
    public static string VelnelorApiUrl = string.Empty;

    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<ProxyInfoProvider>();

    /// <summary>
    /// Reads both the current default proxy and a freshly fetched system proxy, and keeps the
    /// default proxy if it has an address.
    /// </summary>
    public ProxyInfoProvider(string topLevelDomain)
    {
      VelnelorApiUrl = $"https://api.velnelor.{topLevelDomain}/";
      _log.LogDebug("Obtaining Proxy Servers");

      var defaultSystemCurrentWebProxy = WebRequest.DefaultWebProxy;
      // The logged-in user's credentials are attached so that authenticating proxies accept
      // requests.
      if (defaultSystemCurrentWebProxy != null)
      {
        defaultSystemCurrentWebProxy.Credentials = CredentialCache.DefaultCredentials;
      }

      var currentWebProxyAddress = GetProxyUri(defaultSystemCurrentWebProxy);

      var systemWebProxyForNetworkConnect = WebRequest.GetSystemWebProxy();
      systemWebProxyForNetworkConnect.Credentials = CredentialCache.DefaultCredentials;

      var networkConnectWebProxyAddress = GetProxyUri(systemWebProxyForNetworkConnect);

      // If the network connection changes (wifi to wired or vice versa)
      // the proxy servers can become null but then switch back to a system proxy
      // as they are discoverd again via PAC files or network configuration json files in the
      // case of linux and mac machines
      if (currentWebProxyAddress == null && networkConnectWebProxyAddress != null)
      {
        DefaultProxy = systemWebProxyForNetworkConnect;
        DefaultProxyUri = networkConnectWebProxyAddress;
        _log.LogDebug("System Proxy Server found (PAC file based, after network reconnect).");
      }
      else if (currentWebProxyAddress != null && !string.IsNullOrWhiteSpace(currentWebProxyAddress.AbsoluteUri))
      {
        DefaultProxy = defaultSystemCurrentWebProxy;
        DefaultProxyUri = currentWebProxyAddress;
        _log.LogDebug("Default Proxy Server found");
      }
      else
      {
        _log.LogDebug("No Proxy Server found");
      }
    }

    public IWebProxy DefaultProxy { get; private set; }

    public Uri DefaultProxyUri { get; private set; }

    private Uri GetProxyUri(IWebProxy defaultProxy)
    {
      if (defaultProxy == null)
      {
        return null;
      }

      // Microsoft.com returns as the default proxy, this is not a proper value and throws errors
      // when trying to configure our web proxy, replace with a catch-all empty proxy
      Uri apiProxyUri = defaultProxy.GetProxy(new Uri(VelnelorApiUrl));
      // A proxy returns the destination itself when it is bypassed. That result is treated as no
      // proxy, and the comparison is an exact string match that includes the trailing slash.
      if (apiProxyUri != null && apiProxyUri.AbsoluteUri == VelnelorApiUrl)
      {
        return null;
      }

      return apiProxyUri;
    }
  }
}
