// Plain stand-in for the macOS API (WebKit), for building and running here; on a Mac the programs build against the real SDK.
// There is no web engine here: the web view keeps what it is asked to load and the scripts it is asked to
// run, and runs none of them.
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    public class WKWebView : NSView
    {
        private readonly List<string> _scripts = new();

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame)
        {
            Configuration = configuration;
        }

        public WKWebViewConfiguration Configuration { get; }
        public WKUIDelegate UIDelegate { get; set; }
        public WKNavigationDelegate NavigationDelegate { get; set; }

        // The address last asked for (the base URL, or about:blank, after LoadHtmlString).
        public NSUrl Url { get; private set; }

        /// <summary>
        /// Not part of WebKit's WKWebView: a copy of every script passed to EvaluateJavaScript so
        /// far, in call order, so callers can check what would have run.
        /// </summary>
        public IReadOnlyList<string> EvaluatedScripts
        {
            get
            {
                lock (_scripts)
                    return _scripts.ToArray();
            }
        }

        /// <summary>
        /// Unlike WebKit, only the address is kept: no navigation starts, and the navigation
        /// delegate is never asked or told anything.
        /// </summary>
        public void LoadRequest(NSUrlRequest request) => Url = request.Url;

        public void LoadHtmlString(string htmlString, NSUrl baseUrl) => Url = baseUrl ?? new NSUrl("about:blank");

        public void EvaluateJavaScript(NSString javascript, WKJavascriptEvaluationResult completionHandler) =>
            EvaluateJavaScript(javascript.ToString(), completionHandler);

        /// <summary>
        /// Unlike WebKit, which runs the script in the page and later passes its result or error to
        /// the handler, this stub only records the script and calls the handler at once on the
        /// caller's thread, with both result and error null.
        /// </summary>
        public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
        {
            lock (_scripts)
                _scripts.Add(javascript);
            completionHandler?.Invoke(null, null);
        }
    }

    public class WKWebViewConfiguration : NSObject
    {
        private static readonly string[] _builtInSchemes = { "http", "https", "file", "about", "data", "blob", "javascript", "ws", "wss" };
        private readonly Dictionary<string, IWKUrlSchemeHandler> _schemeHandlers = new(StringComparer.OrdinalIgnoreCase);

        public WKWebViewConfiguration() { }

        public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
        public WKPreferences Preferences { get; set; } = new WKPreferences();
        public WKWebpagePreferences DefaultWebpagePreferences { get; set; } = new WKWebpagePreferences();

        // As in WebKit, a scheme it handles itself cannot be taken over.
        public void SetUrlSchemeHandler(IWKUrlSchemeHandler urlSchemeHandler, string urlScheme)
        {
            if (string.IsNullOrEmpty(urlScheme) || _builtInSchemes.Contains(urlScheme.ToLowerInvariant()))
                throw new ArgumentException($"'{urlScheme}' is a URL scheme that WKWebView handles natively", nameof(urlScheme));
            _schemeHandlers[urlScheme] = urlSchemeHandler;
        }

        public IWKUrlSchemeHandler GetUrlSchemeHandler(string urlScheme) =>
            _schemeHandlers.TryGetValue(urlScheme, out var handler) ? handler : null;
    }

    public class WKUserContentController : NSObject
    {
        private readonly List<WKUserScript> _userScripts = new();

        public WKUserContentController() { }

        public WKUserScript[] UserScripts => _userScripts.ToArray();

        public void AddUserScript(WKUserScript userScript) => _userScripts.Add(userScript);
    }

    public enum WKUserScriptInjectionTime : long
    {
        AtDocumentStart = 0,
        AtDocumentEnd = 1,
    }

    public class WKUserScript : NSObject
    {
        public WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
        {
            Source = source;
            InjectionTime = injectionTime;
            IsForMainFrameOnly = isForMainFrameOnly;
        }

        public NSString Source { get; }
        public WKUserScriptInjectionTime InjectionTime { get; }
        public bool IsForMainFrameOnly { get; }
    }

    public class WKPreferences : NSObject
    {
        public WKPreferences() { }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool JavaScriptEnabled { get; set; } = true;
    }

    public class WKWebpagePreferences : NSObject
    {
        public WKWebpagePreferences() { }

        public bool AllowsContentJavaScript { get; set; } = true;
    }

    public class WKFrameInfo : NSObject
    {
    }

    public class WKUIDelegate : NSObject
    {
        // No panel can be shown here: the prompt ends as if cancelled (null).
        public virtual void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler) =>
            completionHandler(null);
    }

    public enum WKNavigationType : long
    {
        LinkActivated = 0,
        Other = -1,
    }

    public enum WKNavigationActionPolicy : long
    {
        Cancel = 0,
        Allow = 1,
    }

    public class WKNavigationAction : NSObject
    {
        public WKNavigationAction(NSUrlRequest request, WKNavigationType navigationType)
        {
            Request = request;
            NavigationType = navigationType;
        }

        public NSUrlRequest Request { get; }
        public WKNavigationType NavigationType { get; }
    }

    public class WKNavigationDelegate : NSObject
    {
        public virtual void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler) =>
            decisionHandler(WKNavigationActionPolicy.Allow);
    }

    public interface IWKUrlSchemeHandler
    {
        void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
        void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
    }

    public interface IWKUrlSchemeTask
    {
        NativeHandle Handle { get; }
        NSUrlRequest Request { get; }
        void DidReceiveResponse(NSUrlResponse response);
        void DidReceiveData(NSData data);
        void DidFinish();
        void DidFailWithError(NSError error);
    }

    public interface IWKScriptMessageHandler
    {
        void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    public class WKScriptMessage : NSObject
    {
        public WKScriptMessage(NSObject body) { Body = body; }
        public NSObject Body { get; }
    }
}
