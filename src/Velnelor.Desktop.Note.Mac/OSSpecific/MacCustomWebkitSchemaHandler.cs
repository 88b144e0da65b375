/*
 * Serves the web view's custom-scheme requests from IResourceManager streams. The absolute URL
 * selects a stream and the URL yields the MIME type. URLs whose lowercased resource specifier is
 * listed in AllowCORS get an HTTP 200 response with "Access-Control-Allow-Origin: *". Others get a
 * plain response. A missing stream fails the task. StopUrlSchemeTask does nothing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Note.Core.UI;
using Velnelor.Desktop.Note.UI.WhitelistCORS;
using log4net;
using System;
using System.Net;
using WebKit;

namespace Velnelor.Desktop.Note.Mac.OSSpecific
{
    public class MacCustomWebkitSchemaHandler : NSObject, IWKUrlSchemeHandler
    {
        private IResourceManager _resourceManager;

        private ILog _log = VelnelorDesktopLogger.GetALog<MacCustomWebkitSchemaHandler>();

        public MacCustomWebkitSchemaHandler()
        {
            _resourceManager = AppDelegate.Container.ResolveInstance<IResourceManager>();
        }

        public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
        {
            // A request without a URL returns without calling any task callback.
            if (urlSchemeTask.Request == null || urlSchemeTask.Request.Url == null)
            {
                return;
            }

            try
            {
                _log.Info("CustomProtocol for -" + urlSchemeTask.Request.Url.AbsoluteString);

                var url = urlSchemeTask.Request.Url.AbsoluteString;


                var stream = _resourceManager.GetResourceStreamForUri(url) ;

                _log.Info("FOUND for -" + (stream != null).ToString());

                if (stream != null)
                {
                    var mimeType = url.GetMimeTypeFromUrl();

                    // An expected length of -1 means the content length is unknown.
                    var response = new NSUrlResponse(urlSchemeTask.Request.Url, mimeType, -1, null);
                    // The resource specifier is the URL text after the scheme's colon. It is
                    // lowercased before the lookup.
                    if (AllowCORS.Contains(urlSchemeTask.Request.Url.ResourceSpecifier.ToLower()))
                    {
                        var headers = new NSDictionary(new NSString("Access-Control-Allow-Origin"), new NSString("*"));
                        var corsResponse = new NSHttpUrlResponse(urlSchemeTask.Request.Url,
                            (int) HttpStatusCode.OK, null, headers);

                        urlSchemeTask.DidReceiveResponse(corsResponse);
                        // The whole stream is read into one NSData and sent in a single chunk
                        // before finishing.
                        urlSchemeTask.DidReceiveData(NSData.FromStream(stream));
                        urlSchemeTask.DidFinish();

                    }
                    else
                    {
                        urlSchemeTask.DidReceiveResponse(response);
                        urlSchemeTask.DidReceiveData(NSData.FromStream(stream));
                        urlSchemeTask.DidFinish();
                    }
                }
                else
                {
                    urlSchemeTask.DidFailWithError(new NSError());
                    _log.Warn("NOT FOUND for -" + url);
                }
            }
            catch (Exception e)
            {
                _log.LogException(e);
            }
        }

        public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
        {
         }
    }
}
