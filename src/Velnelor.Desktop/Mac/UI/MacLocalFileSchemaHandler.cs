/*
 * Serves WebKit requests for a URL scheme from local files, taking the whole body as a byte array
 * from the UI facade resolved at construction. Each request gets a response, its data and a
 * finish, or a not-found error when the facade returns null. StopUrlSchemeTask does nothing.
 */
using System;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Mac.UI.CocoaAssets;
using Microsoft.Extensions.Logging;
using WebKit;

namespace Velnelor.Desktop.Mac.UI;

public class MacLocalFileSchemaHandler : NSObject, IWKUrlSchemeHandler
{
    private ILogger _log = VelnelorDesktopLogger.GetALog<MacLocalFileSchemaHandler>();

    private readonly IUIFacade uIFacade;

    public MacLocalFileSchemaHandler()
    {
        uIFacade = ModernDesktopContainer.ResolveInstance<IUIFacade>();
    }

    public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {
        // This check sits outside the try, and a request without a URL is returned from with no
        // reply.
        if (urlSchemeTask.Request == null || urlSchemeTask.Request.Url == null) return;
        try
        {
            var url = urlSchemeTask.Request.Url.AbsoluteString;
            _log.LogInformation("CustomProtocol for -" + url);
            var resource = uIFacade.GetBytesForLocalFileUri(url);
            _log.LogInformation("FOUND for -" + (resource != null));
            if (resource != null)
            {
                var mimeType = UIFacade.GetMimeType(url);
                // -1 marks the expected content length as unknown.
                var response = new NSUrlResponse(urlSchemeTask.Request.Url, mimeType, -1, null);
                urlSchemeTask.DidReceiveResponse(response);
                urlSchemeTask.DidReceiveData(NSData.FromArray(resource));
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
            // Exceptions are logged and swallowed, leaving the task without a finish or failure
            // call.
            VelnelorDesktopLogger.LogException(_log, exc);
        }
    }

    public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
    {

    }
}
