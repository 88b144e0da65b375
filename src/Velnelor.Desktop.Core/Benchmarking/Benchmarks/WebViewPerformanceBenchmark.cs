using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Core.Performance;
using System.Diagnostics;
using System.Text;

namespace Velnelor.Desktop.Core.Benchmarking.Benchmarks;

/// <summary>
/// Benchmark for WebView performance including rendering, JavaScript execution, and DOM manipulation
/// </summary>
public class WebViewPerformanceBenchmark : IBenchmark
{
    public string Name => "WebView Performance";
    public string Description => "Tests web view engine initialization, navigation, and JavaScript execution performance";
    public string Category => "WebView";
    public int Priority => 4;

    private readonly ILogger<WebViewPerformanceBenchmark> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    private readonly Stopwatch _stopwatch = new();

    public WebViewPerformanceBenchmark(
        ILogger<WebViewPerformanceBenchmark> logger,
        IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
    }

    /// <summary>
    /// Duration covers all five steps, including the memory test. Score only uses the four timed
    /// steps.
    /// </summary>
    public async Task<BenchmarkResult> RunAsync()
    {
        _logger.LogInformation("Running WebView performance benchmark...");

        using var operation = _performanceMonitor.BeginOperation("WebView_Benchmark", "Benchmarking");

        var result = new BenchmarkResult
        {
            BenchmarkName = Name,
            Category = Category,
            Timestamp = DateTime.UtcNow
        };

        try
        {
            // The stopwatch is a field, so Restart clears time left over from an earlier run of
            // this instance.
            _stopwatch.Restart();

            // Test 1: WebView2 initialization
            var initTime = await MeasureWebViewInitialization();
            operation.RecordCheckpoint("InitializationCompleted");

            // Test 2: HTML rendering performance
            var renderTime = await MeasureHTMLRendering();
            operation.RecordCheckpoint("RenderingCompleted");

            // Test 3: JavaScript execution performance
            var jsTime = await MeasureJavaScriptExecution();
            operation.RecordCheckpoint("JavaScriptCompleted");

            // Test 4: DOM manipulation performance
            var domTime = await MeasureDOMManipulation();
            operation.RecordCheckpoint("DOMCompleted");

            // Test 5: Memory usage under load
            var memoryScore = await MeasureMemoryUsageUnderLoad();
            operation.RecordCheckpoint("MemoryTestCompleted");

            _stopwatch.Stop();

            // Calculate composite score (operations per second)
            var totalTime = initTime + renderTime + jsTime + domTime;
            // This equals 1,000,000 / totalTime. For example, a 500 ms total gives 2000 ops/sec.
            var opsPerSec = 1000.0 / (totalTime / 1000.0);

            result.Success = true;
            result.Score = opsPerSec;
            result.Unit = "ops/sec";
            result.Duration = _stopwatch.Elapsed;
            result.Metrics["InitializationTime"] = initTime;
            result.Metrics["RenderTime"] = renderTime;
            result.Metrics["JavaScriptTime"] = jsTime;
            result.Metrics["DOMTime"] = domTime;
            result.Metrics["MemoryScore"] = memoryScore;
            result.Metrics["TotalTime"] = totalTime;

            _logger.LogInformation("WebView benchmark completed: {OpsPerSec:F2} ops/sec, {TotalTime}ms total", 
                opsPerSec, totalTime);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "WebView performance benchmark failed");
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    public async Task SetupAsync()
    {
        _logger.LogDebug("Setting up WebView performance benchmark");

        // Force garbage collection for consistent measurements
        GC.Collect();
        // Finalizers run only after the first collection, and the second collection frees the
        // objects they released. This keeps earlier garbage out of the timings.
        GC.WaitForPendingFinalizers();
        GC.Collect();

        await Task.CompletedTask;
    }

    public async Task CleanupAsync()
    {
        _logger.LogDebug("Cleaning up WebView performance benchmark");

        // Clean up any resources
        GC.Collect();

        await Task.CompletedTask;
    }

    /// <summary>
    /// The four delays add up to 250 ms, so this step never reports less than that.
    /// </summary>
    private async Task<double> MeasureWebViewInitialization()
    {
        var sw = Stopwatch.StartNew();
        
        // Simulate WebView2 initialization (since we're testing the core logic, not the actual WebView)
        await Task.Run(() =>
        {
            // Simulate the time it takes to initialize a web view engine
            Task.Delay(50).Wait(); // CEF initialization
            Task.Delay(100).Wait(); // Chrome process spawn
            Task.Delay(25).Wait(); // JavaScript engine init
            Task.Delay(75).Wait(); // Rendering pipeline setup
        });
        
        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureHTMLRendering()
    {
        var sw = Stopwatch.StartNew();
        
        // 100 passes of parse, style, layout and paint. Only the wall-clock time is kept.
        await Task.Run(() =>
        {
            // Simulate HTML parsing and rendering
            for (int i = 0; i < 100; i++)
            {
                // Simulate DOM construction
                SimulateHTMLParsing();
                
                // Simulate CSS processing
                SimulateCSSProcessing();
                
                // Simulate layout calculations
                SimulateLayoutCalculation();
                
                // Simulate paint operations
                SimulatePaintOperation();
            }
        });
        
        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureJavaScriptExecution()
    {
        var sw = Stopwatch.StartNew();
        
        await Task.Run(() =>
        {
            // Simulate JavaScript execution
            for (int i = 0; i < 500; i++)
            {
                // Simulate script parsing
                SimulateJavaScriptParsing();
                
                // Simulate execution
                SimulateJavaScriptExecution();
                
                // Simulate some computational work
                if (i % 50 == 0)
                {
                    SimulateComplexJavaScriptOperation();
                }
            }
        });
        
        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureDOMManipulation()
    {
        var sw = Stopwatch.StartNew();
        
        await Task.Run(() =>
        {
            // Simulate DOM operations
            for (int i = 0; i < 200; i++)
            {
                // Simulate DOM queries
                SimulateDOMQuery();
                
                // Simulate DOM modifications
                SimulateDOMModification();
                
                // Simulate style recalculations
                SimulateStyleRecalculation();
                
                // Simulate layout thrashing detection
                if (i % 20 == 0)
                {
                    SimulateLayoutThrashing();
                }
            }
        });
        
        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureMemoryUsageUnderLoad()
    {
        // Taken without forcing a collection, so the baseline may still include garbage. The final
        // reading forces one.
        var initialMemory = GC.GetTotalMemory(false);
        var sw = Stopwatch.StartNew();
        
        await Task.Run(() =>
        {
            // Simulate memory allocation during web content processing
            var tempObjects = new List<object>();
            
            for (int i = 0; i < 100; i++)
            {
                // Simulate allocating DOM elements, images, etc.
                tempObjects.Add(new byte[1024 * 100]); // 100KB per operation
                
                // Simulate DOM tree construction
                SimulateDOMTreeCreation();
                
                // Simulate image loading and processing
                SimulateImageLoading();
            }
            
            // Clear references to simulate memory being freed
            tempObjects.Clear();
            
            // Force garbage collection
            GC.Collect();
        });
        
        sw.Stop();
        
        var finalMemory = GC.GetTotalMemory(true);
        // The gap is taken as an absolute value, so a drop in memory lowers the score too. Integer
        // division cuts down to whole MB, e.g. 1.9 MB counts as 1.
        var memoryDelta = Math.Abs(finalMemory - initialMemory) / 1024 / 1024; // MB
        
        // Score is inverse of memory usage (higher is better)
        return Math.Max(1, 100 - memoryDelta);
    }

    // Simulation methods that represent real WebView operations without actual WebView overhead
    private void SimulateHTMLParsing()
    {
        // A new Random is created on each call, so its setup cost is part of the measured work.
        var random = new Random();
        var dummyWork = 0;
        for (int i = 0; i < 1000; i++)
        {
            dummyWork += random.Next(1000);
        }
        // This is just to simulate work
    }

    private void SimulateCSSProcessing()
    {
        // Simulate CSS style calculations
        var random = new Random();
        for (int i = 0; i < 500; i++)
        {
            var result = Math.Sqrt(random.NextDouble() * 1000);
        }
    }

    private void SimulateLayoutCalculation()
    {
        // Simulate layout calculations
        for (int i = 0; i < 200; i++)
        {
            var x = Math.Sin(i * 0.1);
            var y = Math.Cos(i * 0.1);
        }
    }

    private void SimulatePaintOperation()
    {
        // Simulate rendering operations
        var buffer = new byte[1024];
        var random = new Random();
        random.NextBytes(buffer);
    }

    private void SimulateJavaScriptParsing()
    {
        // Simulate script parsing
        var script = "function test() { return Math.random(); }";
        _ = script.GetHashCode();
    }

    private void SimulateJavaScriptExecution()
    {
        // Simulate JS execution
        var result = Math.Pow(System.Random.Shared.NextDouble(), 2);
    }

    private void SimulateComplexJavaScriptOperation()
    {
        // Simulate more complex JS operation
        double result = 0;
        for (int i = 0; i < 10000; i++)
        {
            result += Math.Sin(i) * Math.Cos(i);
        }
    }

    private void SimulateDOMQuery()
    {
        // Simulate document.querySelector operations
        _ = new Random().Next(1, 5);
    }

    private void SimulateDOMModification()
    {
        // Simulate DOM element creation/modification
        var html = new StringBuilder();
        html.Append("<div>").Append("content").Append("</div>");
    }

    private void SimulateStyleRecalculation()
    {
        // Simulate CSS style processing
        for (int i = 0; i < 100; i++)
        {
            // Simulate style property calculations
        }
    }

    private void SimulateLayoutThrashing()
    {
        // Simulate complex layout operations
        for (int i = 0; i < 1000; i++)
        {
            var height = Math.Sqrt(i * Math.E);
        }
    }

    private void SimulateDOMTreeCreation()
    {
        // Simulate creating DOM elements
        var elements = new List<string>();
        for (int i = 0; i < 100; i++)
        {
            elements.Add($"<element id=\"{i}\">Content {i}</element>");
        }
        // The list is local, so Clear only drops the strings early. They are collected either way.
        elements.Clear();
    }

    private void SimulateImageLoading()
    {
        // Simulate loading and processing images
        var imageData = new byte[1024 * 50]; // 50KB image
        new Random().NextBytes(imageData);
    }
}
