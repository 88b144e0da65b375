/*
 * Disposable window contract that can show, hide, navigate, run scripts and expose its web view
 * engine.
 */
using System;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.Browser;

public interface IModernMainWindow : IDisposable
{
    void Show();
    
    void Hide();
    
    Task NavigateAsync(string url);
    
    Task ExecuteJavaScriptAsync(string script);
    
    IWebViewEngine Engine { get; }
}
