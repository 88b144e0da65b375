/*
 * Times five disk workloads in a temporary folder unique to each instance and combines them into
 * one ops/sec score for the benchmarking framework. SetupAsync must create the folder first.
 * RunAsync then runs the phases strictly in order, and CleanupAsync deletes the folder afterwards.
 * Each phase runs its blocking file calls on a thread-pool task and returns its own elapsed whole
 * milliseconds; RunAsync sums these into the score and throughput, while a separate stopwatch
 * records wall time. The read phase depends on files left by the write phase, and progress goes to
 * the performance monitor as named checkpoints inside one operation scope.
 */
using Velnelor.Desktop.Core.Performance;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Velnelor.Desktop.Core.Benchmarking.Benchmarks;

/// <summary>
/// Benchmark that measures file I/O performance
/// </summary>
public class FileIOBenchmark : IBenchmark
{
    private readonly ILogger<FileIOBenchmark> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    /// <summary>
    /// Every phase writes under this path, so SetupAsync must create it before RunAsync; otherwise
    /// the first write throws and the run is reported as failed.
    /// </summary>
    private readonly string _testDirectory;

    public string Name => "File I/O Performance";
    public string Description => "Tests file system read/write performance and SQLite database operations";
    public string Category => "FileIO";
    public int Priority => 3;

    /// <summary>
    /// This is shared by every RunAsync call on this instance. It spans all phases plus checkpoint
    /// recording and feeds only Duration; the score uses the per-phase timers instead.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    public FileIOBenchmark(
        ILogger<FileIOBenchmark> logger,
        IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
        // A new GUID per instance keeps concurrent or repeated runs from sharing files; the parent
        // VelnelorBenchmark folder itself is never removed.
        _testDirectory = Path.Combine(Path.GetTempPath(), "VelnelorBenchmark", Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Run file I/O benchmark
    /// </summary>
    public async Task<BenchmarkResult> RunAsync()
    {
        _logger.LogInformation("Running file I/O benchmark...");
        
        // This is disposed when RunAsync returns, on success or failure, which closes the
        // monitored operation after whatever checkpoints were reached.
        using var operation = _performanceMonitor.BeginOperation("FileIO_Benchmark", "Benchmarking");
        
        var result = new BenchmarkResult
        {
            BenchmarkName = Name,
            Category = Category,
            Timestamp = DateTime.UtcNow
        };

        try
        {
            _stopwatch.Restart();

            // Test sequential write performance
            var writeTime = await MeasureSequentialWrites();
            operation.RecordCheckpoint("SequentialWritesCompleted");

            // Test sequential read performance
            var readTime = await MeasureSequentialReads();
            operation.RecordCheckpoint("SequentialReadsCompleted");

            // Test random I/O performance
            var randomIOTime = await MeasureRandomIO();
            operation.RecordCheckpoint("RandomIOCompleted");

            // Test small file operations
            var smallFileTime = await MeasureSmallFileOperations();
            operation.RecordCheckpoint("SmallFileOpsCompleted");

            // Test SQLite operations
            var sqliteTime = await MeasureSQLiteOperations();
            operation.RecordCheckpoint("SQLiteCompleted");

            _stopwatch.Stop();

            // This sums per-phase whole-millisecond timings, so it leaves out the time between
            // phases that _stopwatch includes.
            var totalTime = writeTime + readTime + randomIOTime + smallFileTime + sqliteTime;
            // For example, phases totalling 2500 ms give 5000 / 2.5 = 2000 ops/sec. A total of 0
            // ms yields positive infinity, since this is double division.
            var opsPerSec = 5000 / (totalTime / 1000.0);
            
            result.Success = true;
            result.Score = opsPerSec;
            result.Unit = "ops/sec";
            result.Duration = _stopwatch.Elapsed;
            result.Metrics["WriteTime"] = writeTime;
            result.Metrics["ReadTime"] = readTime;
            result.Metrics["RandomIOTime"] = randomIOTime;
            result.Metrics["SmallFileTime"] = smallFileTime;
            result.Metrics["SQLiteTime"] = sqliteTime;
            result.Metrics["TotalTime"] = totalTime;
            result.Metrics["ThroughputMBps"] = CalculateThroughput(totalTime);

            _logger.LogInformation("File I/O benchmark completed: {OpsPerSec:F2} ops/sec, {TotalTime}ms total", 
                opsPerSec, totalTime);
        }
        catch (Exception ex)
        {
            // An exception in any phase skips the remaining phases, and Score, Unit, Duration and
            // Metrics keep their defaults; only the message is kept.
            _logger.LogError(ex, "File I/O benchmark failed");
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Setup before benchmark runs
    /// </summary>
    public async Task SetupAsync()
    {
        _logger.LogDebug("Setting up file I/O benchmark");
        
        // Create test directory
        if (Directory.Exists(_testDirectory))
        {
            // The folder is cleared first, so a repeated setup on the same instance starts from an
            // empty directory.
            Directory.Delete(_testDirectory, true);
        }
        Directory.CreateDirectory(_testDirectory);

        // No asynchronous work happens here, so the returned task is already complete.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Cleanup after benchmark runs
    /// </summary>
    public async Task CleanupAsync()
    {
        _logger.LogDebug("Cleaning up file I/O benchmark");
        
        // A failed delete, such as a file still held open, is logged as a warning and not rethrown
        // to the caller.
        try
        {
            if (Directory.Exists(_testDirectory))
            {
                Directory.Delete(_testDirectory, true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to clean up test directory: {Directory}", _testDirectory);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Measure sequential write performance
    /// </summary>
    private async Task<double> MeasureSequentialWrites()
    {
        // One random 1MB buffer is reused for all ten files, so every file has identical contents.
        var testData = new byte[1024 * 1024]; // 1MB
        new Random().NextBytes(testData);
        
        // The timer starts after the buffer is filled, so generating the random bytes is not
        // counted.
        var stopwatch = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            for (int i = 0; i < 10; i++) // Write 10MB total
            {
                var fileName = Path.Combine(_testDirectory, $"write_test_{i}.dat");
                File.WriteAllBytes(fileName, testData);
            }
        });

        stopwatch.Stop();
        // The result is whole milliseconds as a double, so a phase faster than 1 ms reports 0.
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Measure sequential read performance
    /// </summary>
    private async Task<double> MeasureSequentialReads()
    {
        var stopwatch = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            for (int i = 0; i < 10; i++)
            {
                var fileName = Path.Combine(_testDirectory, $"write_test_{i}.dat");
                // A missing file is skipped without error, so if the write phase did not produce
                // files this loop does almost no I/O.
                if (File.Exists(fileName))
                {
                    // The returned bytes are discarded; only the time taken counts.
                    File.ReadAllBytes(fileName);
                }
            }
        });

        stopwatch.Stop();
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Measure random I/O performance
    /// </summary>
    private async Task<double> MeasureRandomIO()
    {
        var random = new Random();
        var buffer = new byte[4096];
        var stopwatch = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            var fileName = Path.Combine(_testDirectory, "random_io_test.dat");
            
            // Create file with enough data
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // SetLength extends the file without writing data, which gives a 10MB region to
                // seek within.
                fs.SetLength(10 * 1024 * 1024); // 10MB
            }

            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
            {
                for (int i = 0; i < 1000; i++)
                {
                    // The upper bound is exclusive, so the largest start is 10MB minus 4097, and
                    // every 4096-byte access ends inside the file.
                    var position = random.Next(0, (int)(fs.Length - buffer.Length));
                    fs.Seek(position, SeekOrigin.Begin);
                    
                    // Even iterations read and odd ones write, 500 of each. Each write stores
                    // whatever the preceding read left in the buffer.
                    if (i % 2 == 0)
                    {
                        fs.Read(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        fs.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        });

        stopwatch.Stop();
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Measure small file operations (metadata-heavy)
    /// </summary>
    private async Task<double> MeasureSmallFileOperations()
    {
        var smallData = System.Text.Encoding.UTF8.GetBytes("This is a small test file for metadata operations");
        var stopwatch = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            var subDir = Path.Combine(_testDirectory, "small_files");
            // The subfolder stays after its files are deleted; CleanupAsync removes it along with
            // the parent.
            Directory.CreateDirectory(subDir);

            // Create many small files
            for (int i = 0; i < 1000; i++)
            {
                // Creating, reading and then deleting 1000 tiny files measures per-file overhead
                // rather than bytes moved.
                var fileName = Path.Combine(subDir, $"small_{i}.txt");
                File.WriteAllBytes(fileName, smallData);
            }

            // Read all small files
            for (int i = 0; i < 1000; i++)
            {
                var fileName = Path.Combine(subDir, $"small_{i}.txt");
                File.ReadAllBytes(fileName);
            }

            // Delete files
            for (int i = 0; i < 1000; i++)
            {
                var fileName = Path.Combine(subDir, $"small_{i}.txt");
                File.Delete(fileName);
            }
        });

        stopwatch.Stop();
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Measure SQLite operation performance
    /// </summary>
    private async Task<double> MeasureSQLiteOperations()
    {
        // This is a plain file accessed through FileStream, and no database library is called in
        // this method.
        var dbPath = Path.Combine(_testDirectory, "benchmark.db");
        var stopwatch = Stopwatch.StartNew();

        await Task.Run(() =>
        {
            // Simulate SQLite file operations with binary data that mimics database access patterns
            using (var dbFile = new FileStream(dbPath, FileMode.Create, FileAccess.Write))
            {
                // Write 8KB "page" to simulate initial database structure
                var pageData = new byte[8192]; // 8KB page size
                // The zero-filled header makes the first appended record start at offset 8192.
                dbFile.Write(pageData, 0, pageData.Length);
            }

            // Simulate frequent writes (like database inserts)
            using (var dbFile = new FileStream(dbPath, FileMode.Append, FileAccess.Write))
            {
                var recordData = new byte[256]; // 256 byte records
                for (int i = 0; i < 1000; i++)
                {
                    dbFile.Write(recordData, 0, recordData.Length);
                    // This is true at i = 0, 100, ..., 900, giving ten flushes across the 1000
                    // records.
                    if (i % 100 == 0) // Periodic flush (like database transaction)
                    {
                        dbFile.Flush();
                    }
                }
            }

            // Simulate reads (like database queries)
            using (var dbFile = new FileStream(dbPath, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[256];
                var random = new Random();
                
                for (int i = 0; i < 500; i++)
                {
                    // Random access pattern typical of index lookups
                    var position = 8192 + (random.Next(1000) * 256); // Skip header page
                    // The file holds 8192 + 1000 × 256 = 264192 bytes, so the bound is 263936. The
                    // position for k = 999 equals that bound and is skipped, which leaves records
                    // 0 to 998 readable.
                    if (position < dbFile.Length - 256)
                    {
                        dbFile.Seek(position, SeekOrigin.Begin);
                        dbFile.Read(buffer, 0, buffer.Length);
                    }
                }
            }
        });

        stopwatch.Stop();
        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Calculate throughput in MB/s
    /// </summary>
    private double CalculateThroughput(double totalTimeMs)
    {
        // For example, a 4000 ms total gives 32 / 4 = 8 MB/s. The fixed 32 is divided by the
        // summed time of all five phases, not by the time of any single phase.
        var totalDataMB = 32.0;
        return totalDataMB / (totalTimeMs / 1000.0);
    }
}
