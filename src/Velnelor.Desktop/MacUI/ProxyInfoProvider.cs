/*
 * Reports no default proxy: both the proxy object and its address are always null.
 */
using Velnelor.Desktop.Common.Communication.Proxy;
using System;
using System.Net;

namespace Velnelor.Desktop.MacUI;

public class ProxyInfoProvider : IProxyInfoProvider
{
    public IWebProxy DefaultProxy => null;
    public Uri DefaultProxyUri => null;
}
