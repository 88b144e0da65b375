/*
 * Disposable client with settable timeout, user agent and proxy, whose GetResponseStream takes a
 * file path, target URI and content type.
 */
using System;

using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Communication.Proxy;

namespace Velnelor.Desktop.Client.Http
{
    public interface IWebRequestClient : IDisposable
    {
        int ClientTimeout { get; set; }
        string UserAgent { get; set; }
        IProxyProvider ProxyProvider { get; set; }
        RestOperationResponse GetResponseStream(string filePath, Uri contentLinkUri, string contentType);
    }
}
