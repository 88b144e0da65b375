/*
 * UI facade exposing start and loading page HTML, a JavaScript adapter, resource lookup by URL as
 * a stream or as bytes, and hooks for focus and error logging.
 */
using System.IO;
using Velnelor.Desktop.Core.Adapters;

namespace Velnelor.Desktop.Core.UI
{
    public interface IUIFacade
    {
        string HtmlStartPage { get; }
        IJavascriptAdaptor JavascriptAdapter { get; }
        string LoadingPageHtml { get; }

        void LoadEmbeddedResources();
        Stream GetResourceStreamForUri(string url);
        byte[] GetBytesForLocalFileUri(string url);
        void ApplicationFocused();
        void LogResourceHandlerException(string message);
    }

}
