/*
 * Measures memory behaviour in four timed tests run in sequence: small allocations kept alive,
 * allocate-then-collect, allocation under rising memory load, and large object heap allocation.
 * SetupAsync must run first, since it forces collections, records the baseline heap size and
 * empties the retained list. RunAsync averages three test times into the score and records every
 * result as a metric. Any exception becomes a failed result. CleanupAsync releases what the
 * allocation test kept alive.
 */
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Core.Performance;
using System.Diagnostics;

namespace Velnelor.Desktop.Core.Benchmarking.Benchmarks;

/// <summary>
/// Benchmark for memory management and garbage collection performance
/// </summary>
public class MemoryManagementBenchmark : IBenchmark
{
    public string Name => "Memory Management";
    public string Description => "Tests memory allocation, garbage collection performance, and memory pressure handling";
    public string Category => "Memory";
    public int Priority => 2;

    private readonly ILogger<MemoryManagementBenchmark> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    /// <summary>
    /// Keeps the allocation test's objects live through the later collections, so they count in the
    /// final memory delta until CleanupAsync clears the list.
    /// </summary>
    private readonly List<object> _testObjects = new();
    private readonly Stopwatch _stopwatch = new();
    /// <summary>
    /// Baseline from SetupAsync. Without that call it stays 0, and the delta becomes the whole heap
    /// size.
    /// </summary>
    private long _initialMemory;

    public MemoryManagementBenchmark(
        ILogger<MemoryManagementBenchmark> logger,
        IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
    }

    public async Task<BenchmarkResult> RunAsync()
    {
        _logger.LogInformation("Running memory management benchmark...");

        using var operation = _performanceMonitor.BeginOperation("Memory_Benchmark", "Benchmarking");

        var result = new BenchmarkResult
        {
            BenchmarkName = Name,
            Category = Category,
            Timestamp = DateTime.UtcNow
        };

        try
        {
            _stopwatch.Restart();

            // Test 1: Memory allocation performance
            var allocationTime = await MeasureAllocationPerformance();
            operation.RecordCheckpoint("AllocationCompleted");

            // Test 2: GC performance
            var gcTime = await MeasureGarbageCollectionEfficiency();
            operation.RecordCheckpoint("GCCompleted");

            // Test 3: Memory pressure handling
            var pressureScore = await MeasureMemoryPressureHandling();
            operation.RecordCheckpoint("PressureTestCompleted");

            // Test 4: Large object heap performance
            var lohTime = await MeasureLargeObjectHeapPerformance();
            operation.RecordCheckpoint("LOHCompleted");

            _stopwatch.Stop();

            // Calculate total memory delta
            var finalMemory = GC.GetTotalMemory(false);
            // Integer division truncates to whole megabytes: the 10000 retained 1024-byte buffers
            // alone are 10,240,000 bytes, which becomes 9.
            var memoryDelta = (finalMemory - _initialMemory) / 1024 / 1024; // MB

            // Score the benchmark (lower time is better for these operations)
            var avgTime = (allocationTime + gcTime + lohTime) / 3.0;

            result.Success = true;
            // Mean of the allocation, GC and LOH times, so lower is better; the pressure test
            // appears only in the metrics. For example, 12, 30 and 3 ms give 15 ms.
            result.Score = avgTime;
            result.Unit = "ms";
            result.Duration = _stopwatch.Elapsed;
            result.Metrics["AllocationTime"] = allocationTime;
            result.Metrics["GCTime"] = gcTime;
            result.Metrics["PressureScore"] = pressureScore;
            result.Metrics["LOHTime"] = lohTime;
            result.Metrics["MemoryDelta"] = memoryDelta;
            // CollectionCount is cumulative for the process, so these counts include collections
            // from before this run and the forced ones inside the tests.
            result.Metrics["Gen0Collections"] = GC.CollectionCount(0);
            result.Metrics["Gen1Collections"] = GC.CollectionCount(1);
            result.Metrics["Gen2Collections"] = GC.CollectionCount(2);

            _logger.LogInformation("Memory benchmark completed: {CompositeScore:F2}ms average, {MemoryDelta}MB delta",
                avgTime, memoryDelta);
        }
        catch (Exception ex)
        {
            // The caller gets a result with Success false instead of the exception; checkpoints
            // already recorded remain.
            _logger.LogError(ex, "Memory management benchmark failed");
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    public async Task SetupAsync()
    {
        _logger.LogDebug("Setting up memory management benchmark");

        // Force garbage collection to start with a clean state
        GC.Collect();
        // Collect, wait for finalizers, then collect again, so objects freed only after their
        // finalizers ran are reclaimed before the baseline is taken.
        GC.WaitForPendingFinalizers();
        GC.Collect();

        _initialMemory = GC.GetTotalMemory(false);
        _testObjects.Clear();

        await Task.CompletedTask;
    }

    public async Task CleanupAsync()
    {
        _logger.LogDebug("Cleaning up memory management benchmark");

        // Clean up test objects
        _testObjects.Clear();

        // Force final garbage collection
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        await Task.CompletedTask;
    }

    private async Task<double> MeasureAllocationPerformance()
    {
        var sw = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            // Allocate many small objects
            for (int i = 0; i < 10000; i++)
            {
                var obj = new TestObject($"Object_{i}", new byte[1024]);
                _testObjects.Add(obj);
            }
        });

        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureGarbageCollectionEfficiency()
    {
        var sw = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            // Create temporary objects that will need garbage collection
            var tempList = new List<object>();

            // Allocate temporary objects
            for (int i = 0; i < 50000; i++)
            {
                // 50000 objects with 512-byte buffers, about 25,600,000 bytes of arrays, all
                // unreachable once the list is cleared, so the time covers both allocating and
                // collecting them.
                tempList.Add(new TestObject($"Temp_{i}", new byte[512]));
            }

            // Clear references to make objects eligible for GC
            tempList.Clear();
            tempList = null;

            // Force garbage collection
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        });

        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureMemoryPressureHandling()
    {
        var sw = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            var largeObjects = new List<byte[]>();

            // The finally empties the list even when an allocation throws, such as
            // OutOfMemoryException; that exception still reaches RunAsync's catch and fails the
            // result.
            try
            {
                // Try to allocate 1GB of memory to create pressure
                for (int i = 0; i < 100; i++)
                {
                    largeObjects.Add(new byte[10 * 1024 * 1024]); // 10MB each

                    // Periodically collect and check the memory load
                    if (i % 10 == 0)
                    {
                        GC.Collect();
                        // The list still references every array, so this blocking collection frees
                        // none of them and only settles the heap before the load is read.
                        GC.GetTotalMemory(true);

                        // Stop once the system reports a high memory load
                        var memoryInfo = GC.GetGCMemoryInfo();
                        // Stopping once the reported load reaches the high-load threshold keeps
                        // the test from pushing the machine further.
                        if (memoryInfo.MemoryLoadBytes >= memoryInfo.HighMemoryLoadThresholdBytes)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Clean up large objects
                largeObjects.Clear();
            }
        });

        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private async Task<double> MeasureLargeObjectHeapPerformance()
    {
        var sw = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            // Allocate objects that go to Large Object Heap (>85KB)
            var lohObjects = new List<byte[]>();

            // The collection after this loop runs while the list still holds all 100 arrays, so it
            // keeps them. They become unreachable only at Clear, and no collection in this test
            // follows that.
            for (int i = 0; i < 100; i++)
            {
                // 102,400 bytes each, above the 85,000-byte large object heap threshold; 100 of
                // them total 10,240,000 bytes.
                lohObjects.Add(new byte[100 * 1024]); // 100KB each - goes to LOH
            }

            // Force garbage collection
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Clear references
            lohObjects.Clear();
        });

        sw.Stop();
        return sw.ElapsedMilliseconds;
    }

    private class TestObject
    {
        public string Name { get; }
        public byte[] Data { get; }

        public TestObject(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }
}
