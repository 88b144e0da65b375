/*
 * Exercises an IWebViewEngineFactory in three stages and records the outcome of each in a
 * WebViewEngineTestResults. It first asks which engines are available, then creates and disposes
 * an engine with automatic selection and fallback. Finally, only if WebView2 was reported
 * available, it creates one with WebView2 requested and fallback turned off. Each stage catches
 * its own exceptions and sets a failure flag, so a failing stage does not stop the later ones.
 */
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Win.UI.Browser;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.Browser;

/// <summary>
/// Simple test utilities for WebView2 engine factory functionality
/// </summary>
public static class WebViewEngineFactoryTest
{
    public static async Task<WebViewEngineTestResults> TestEnginesAsync(IWebViewEngineFactory factory, ILogger logger)
    {
        var results = new WebViewEngineTestResults();
        
        logger.LogInformation("Starting WebView2 engine factory tests...");
        
        // Test engine availability
        try
        {
            var availableEngines = factory.GetAvailableEngines();
            results.AvailableEngines = availableEngines;
            // If this block throws, WebView2Available stays false and the direct-creation stage
            // below is skipped.
            results.WebView2Available = factory.IsEngineAvailable(WebViewEngineType.WebView2);
            
            logger.LogInformation("Available engines: {Engines}", string.Join(", ", availableEngines));
            logger.LogInformation("WebView2 available: {Available}", results.WebView2Available);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to check engine availability");
            results.AvailabilityTestFailed = true;
        }

        // Test auto-selection
        try
        {
            var config = new WebViewEngineConfiguration
            {
                PreferredEngine = WebViewEngineType.Auto,
                EnableFallback = true,
                DevToolsEnabled = false,
                JavaScriptEnabled = true
            };
            
            // The using statement disposes the engine at the end of this try block, since the
            // stage only checks that creation works.
            using var engine = await factory.CreateEngineAsync(config);
            results.AutoSelectionEngine = engine.EngineName;
            results.AutoSelectionSuccess = true;
            
            logger.LogInformation("Auto-selection succeeded: {EngineName} v{Version}", 
                engine.EngineName, engine.EngineVersion);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Auto-selection engine creation failed");
            results.AutoSelectionFailed = true;
        }

        // Test direct WebView2 creation if available
        if (results.WebView2Available)
        {
            try
            {
                // Fallback is off here, unlike in the auto stage, so success means the factory
                // produced an engine with only WebView2 requested.
                var config = new WebViewEngineConfiguration
                {
                    PreferredEngine = WebViewEngineType.WebView2,
                    EnableFallback = false,
                    DevToolsEnabled = false,
                    JavaScriptEnabled = true
                };
                
                using var engine = await factory.CreateEngineAsync(config);
                results.WebView2CreationSuccess = true;
                
                logger.LogInformation("WebView2 engine created successfully: v{Version}", engine.EngineVersion);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "WebView2 engine creation failed");
                results.WebView2CreationFailed = true;
            }
        }
        
        results.TestCompleted = true;
        logger.LogInformation("WebView2 engine factory tests completed");
        
        return results;
    }
}

/// <summary>
/// Results from engine factory testing
/// </summary>
public class WebViewEngineTestResults
{
    /// <summary>
    /// Starts as an empty array so that ToString can join it even when the availability check
    /// failed.
    /// </summary>
    public WebViewEngineType[] AvailableEngines { get; set; } = Array.Empty<WebViewEngineType>();
    public bool WebView2Available { get; set; }
    public bool AvailabilityTestFailed { get; set; }
    
    public bool AutoSelectionSuccess { get; set; }
    public bool AutoSelectionFailed { get; set; }
    public string AutoSelectionEngine { get; set; } = "";
    
    public bool WebView2CreationSuccess { get; set; }
    public bool WebView2CreationFailed { get; set; }
    
    public bool TestCompleted { get; set; }
    
    /// <summary>
    /// Skipped stages count as passed. With WebView2 unavailable and auto-selection working, this
    /// is true once TestCompleted is set, while ToString still shows "WebView2: Failed/N/A".
    /// </summary>
    public bool AllTestsPassed => TestCompleted && 
        !AvailabilityTestFailed && 
        !AutoSelectionFailed && 
        !WebView2CreationFailed;
    
    /// <summary>
    /// Builds a one-line summary in which AutoSelection shows the chosen engine name on success and
    /// "Failed" otherwise.
    /// </summary>
    public override string ToString()
    {
        return $"WebView2 Engine Tests - " +
               $"Available: [{string.Join(", ", AvailableEngines)}], " +
               $"AutoSelection: {(AutoSelectionSuccess ? AutoSelectionEngine : "Failed")}, " +
               $"WebView2: {(WebView2CreationSuccess ? "Success" : "Failed/N/A")}, " +
               $"Overall: {(AllTestsPassed ? "PASSED" : "FAILED")}";
    }
}
