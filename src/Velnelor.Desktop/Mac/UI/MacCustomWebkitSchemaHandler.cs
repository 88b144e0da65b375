/*
 * Serves WebKit requests for a custom URL scheme from resources that the UI facade supplies as
 * streams. WebKit calls StartUrlSchemeTask once per request. The handler looks up the full URL
 * through the facade, which is resolved once at construction. It then buffers the stream and
 * replies with a response, the data and a finish, in that order, or fails the task when the facade
 * returns nothing. StopUrlSchemeTask does nothing.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Mac.UI.CocoaAssets;
using Microsoft.Extensions.Logging;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

public class MacCustomWebkitSchemaHandler : NSObject, IWKUrlSchemeHandler
{
    private ILogger _log = VelnelorDesktopLogger.GetALog<MacCustomWebkitSchemaHandler>();

    private readonly IUIFacade uIFacade;
    
    public MacCustomWebkitSchemaHandler()
    {
        uIFacade = ModernDesktopContainer.ResolveInstance<IUIFacade>();
    }

    public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {
        try
        {
            // A task with no request or URL gets no reply at all, neither data nor an error.
            if (urlSchemeTask?.Request?.Url == null)
            {
                return;
            }
            
            var url = urlSchemeTask.Request.Url.AbsoluteString;
            _log.LogInformation("CustomProtocol for -" + url);
            var resource = uIFacade.GetResourceStreamForUri(url);
            _log.LogInformation("FOUND for -" + (resource != null));

            if (resource != null)
            {
                var mimeType = UIFacade.GetMimeType(url);

                // Copying the stream into memory gives the exact byte count, which is passed as
                // the response's expected length before any data is sent.
                using var ms = new MemoryStream();
                resource.CopyTo(ms);
                byte[] data = ms.ToArray();
            
                var response = new NSUrlResponse(urlSchemeTask.Request.Url, mimeType, data.Length, null);
            
                urlSchemeTask.DidReceiveResponse(response);
                urlSchemeTask.DidReceiveData(NSData.FromArray(data));
                urlSchemeTask.DidFinish();
            }
            else
            {
                urlSchemeTask.DidFailWithError(SchemeHandlerErrors.ResourceNotFound(url));
                _log.LogWarning("Resource not found: " + url);
            }
        }
        catch (Exception exc)
        {
            // Exceptions are logged and not rethrown, so WebKit gets no failure call for the task
            // in that case.
            VelnelorDesktopLogger.LogException(_log, exc);
        }
    }

    public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {
        
    }
}
