/*
 * Times one JSON round trip of generated document data: SetupAsync builds 1000 dictionaries,
 * RunAsync serialises them with ToJson and parses the text back with FromJson under a stopwatch
 * and a performance-monitor operation, and CleanupAsync empties the list. SetupAsync has to come
 * first; RunAsync on the initial or cleared list round-trips an empty list and still reports
 * success.
 */
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Core.Performance;
using System.Diagnostics;

namespace Velnelor.Desktop.Core.Benchmarking.Benchmarks;

/// <summary>
/// Benchmark for the JSON round trip the bridge and the stores do with view data
/// </summary>
public class DataProcessingBenchmark : IBenchmark
{
    public string Name => "Data Processing";
    public string Description => "Tests serialising and parsing document lists as JSON";
    public string Category => "Data";
    public int Priority => 3;

    private const int DocumentCount = 1000;
    private readonly ILogger<DataProcessingBenchmark> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    private List<Dictionary<string, string>> _documents = new();

    public DataProcessingBenchmark(
        ILogger<DataProcessingBenchmark> logger,
        IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
    }

    public Task SetupAsync()
    {
        // Each entry holds a title and a selfUri built from its index, such as "Document 0".
        _documents = Enumerable.Range(0, DocumentCount)
            .Select(i => new Dictionary<string, string> { ["title"] = $"Document {i}", ["selfUri"] = $"https://api.example/documents/{i}" })
            .ToList();
        return Task.CompletedTask;
    }

    public Task<BenchmarkResult> RunAsync()
    {
        _logger.LogInformation("Running data processing benchmark...");
        // The operation stays open until the method returns, so it also spans building the result.
        using var operation = _performanceMonitor.BeginOperation("DataProcessing_Benchmark", "Benchmarking");

        var stopwatch = Stopwatch.StartNew();
        var json = _documents.ToJson();
        var parsed = json.FromJson<List<Dictionary<string, string>>>();
        stopwatch.Stop();
        operation.RecordCheckpoint("RoundTripCompleted");

        // Success only checks that as many entries came back as went in; Score is the round trip's
        // elapsed milliseconds.
        var result = new BenchmarkResult
        {
            BenchmarkName = Name,
            Category = Category,
            Timestamp = DateTime.UtcNow,
            Success = parsed.Count == _documents.Count,
            Score = stopwatch.Elapsed.TotalMilliseconds,
            Unit = "ms",
            Duration = stopwatch.Elapsed
        };
        result.Metrics["Documents"] = parsed.Count;
        result.Metrics["JsonBytes"] = json.Length;
        return Task.FromResult(result);
    }

    public Task CleanupAsync()
    {
        _documents.Clear();
        return Task.CompletedTask;
    }
}
