/*
 * Provides the default proxy both as an IWebProxy object and as its URI.
 */
using System;
using System.Net;

namespace Velnelor.Desktop.Common.Communication.Proxy
{
    public interface IProxyInfoProvider
    {
        IWebProxy DefaultProxy { get; }
        Uri DefaultProxyUri { get; }
    }
}
