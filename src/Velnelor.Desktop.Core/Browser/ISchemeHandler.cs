using System.Net.Http;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

/// <summary>
/// Interface for handling custom URI schemes in WebView
/// </summary>
public interface ISchemeHandler
{
    /// <summary>
    /// Handle incoming scheme request and return response
    /// </summary>
    Task<SchemeHandlerResponse> HandleAsync(SchemeHandlerRequest request);
}
