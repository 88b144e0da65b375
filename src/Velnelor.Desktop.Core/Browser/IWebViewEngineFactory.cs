/*
 * Contract that builds a web view engine from a configuration and reports which engine types are
 * available.
 */
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

public interface IWebViewEngineFactory
{
    Task<IWebViewEngine> CreateEngineAsync(WebViewEngineConfiguration configuration);
    
    WebViewEngineType[] GetAvailableEngines();
    
    bool IsEngineAvailable(WebViewEngineType engineType);
}
