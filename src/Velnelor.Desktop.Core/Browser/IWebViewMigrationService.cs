/*
 * Contract to check whether migration to WebView2 is needed, report its status, run it, copy
 * browser data from one path to another, and create the modern main window.
 */
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

public interface IWebViewMigrationService
{
    Task<WebViewMigrationResult> MigrateToWebView2Async();
    
    Task<bool> IsMigrationNeededAsync();
    
    Task<WebViewMigrationStatus> GetMigrationStatusAsync();
    
    Task<bool> MigrateBrowserDataAsync(string cefDataPath, string webView2DataPath);
    
    Task<IModernMainWindow> CreateModernMainWindowAsync(WebViewEngineConfiguration configuration = null);
}
