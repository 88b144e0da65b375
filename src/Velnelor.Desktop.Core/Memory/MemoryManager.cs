/*
 * Tracks this process's memory, sorts its working-set size into pressure levels, and frees memory
 * by asking registered components to shrink and then forcing garbage collection. A
 * System.Threading.Timer calls CheckMemoryPressure every 10 seconds from construction, but the
 * callback does nothing until StartMemoryMonitoringAsync sets the monitoring flag. When the level
 * changes it raises MemoryPressureChanged, and on reaching High or above it runs OptimizeAsync on
 * the thread pool and raises OptimizationCompleted. SetMemoryPressure lets callers set the level
 * directly; that path instead tells components to handle low memory. Events are raised on
 * whichever thread made the change, often a thread-pool thread.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

using Velnelor.Desktop.Core.Performance;

using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Memory;

/// <summary>
/// Advanced memory manager with monitoring, optimization, and pressure detection
/// Provides comprehensive memory management for large Velnelor Desktop applications
/// </summary>
public class MemoryManager : IMemoryManager, IDisposable
{
    private readonly ILogger<MemoryManager> _logger;
    private readonly IPerformanceMonitor _performanceMonitor;
    /// <summary>
    /// Created in the constructor with no initial delay, so ticks begin at once; Dispose stops it.
    /// </summary>
    private readonly Timer _memoryMonitorTimer;
    /// <summary>
    /// Process caches its memory figures, so GetCurrentUsage calls Refresh before each read; the
    /// handle is released in Dispose.
    /// </summary>
    private readonly Process _currentProcess;
    
    // Memory optimization registry
    private readonly ConcurrentBag<IMemoryOptimizable> _optimizableComponents = [];
    
    // State tracking
    private MemoryPressureLevel _currentPressureLevel = MemoryPressureLevel.Normal;
    /// <summary>
    /// volatile so the timer callback on a pool thread sees changes made by
    /// Start/StopMemoryMonitoringAsync; it starts false, so ticks before the start call return at
    /// once.
    /// </summary>
    private volatile bool _isMonitoring = false;
    
    /// <summary>
    /// True within an automatic optimization run started by CheckMemoryPressure, which raises
    /// OptimizationCompleted itself.
    /// </summary>
    private readonly System.Threading.AsyncLocal<bool> _isAutomaticOptimization = new();
    
    // Memory thresholds (in bytes)
    private readonly long _mediumPressureThreshold = 300L * 1024 * 1024;    // 300MB
    /// <summary>
    /// DetermineMemoryPressureLevel compares with &gt;=, so a working set exactly on a bound
    /// belongs to the higher level.
    /// </summary>
    private readonly long _highPressureThreshold = 500L * 1024 * 1024;      // 500MB  
    private readonly long _criticalPressureThreshold = 800L * 1024 * 1024;  // 800MB

    /// <summary>
    /// Raised from CheckMemoryPressure on the timer thread and from SetMemoryPressure on the
    /// caller's thread, and only when the level actually changes.
    /// </summary>
    public event EventHandler<MemoryPressureEventArgs>? MemoryPressureChanged;
    /// <summary>
    /// Raised once per successful direct OptimizeAsync call and once per automatic run; an
    /// automatic run's result may show WasSuccessful false.
    /// </summary>
    public event EventHandler<MemoryOptimizationEventArgs>? OptimizationCompleted;

    public MemoryManager(ILogger<MemoryManager> logger, IPerformanceMonitor performanceMonitor)
    {
        _logger = logger;
        _performanceMonitor = performanceMonitor;
        _currentProcess = Process.GetCurrentProcess();
        
        // Initialize memory monitoring timer (check every 10 seconds)
        _memoryMonitorTimer = new Timer(CheckMemoryPressure, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        
        // Integer division turns each byte threshold back into whole megabytes, e.g.
        // 300L*1024*1024/1024/1024 = 300.
        _logger.LogInformation("Memory Manager initialized with thresholds: Medium={0}MB, High={1}MB, Critical={2}MB",
            _mediumPressureThreshold / 1024 / 1024,
            _highPressureThreshold / 1024 / 1024,
            _criticalPressureThreshold / 1024 / 1024);
    }

    /// <inheritdoc />
    public MemoryUsageInfo GetCurrentUsage()
    {
        try
        {
            // Refresh process information
            _currentProcess.Refresh();
            
            // GC.GetTotalMemory(false) reads the managed heap size without forcing a collection;
            // the collection counts are cumulative since process start.
            return new MemoryUsageInfo
            {
                TotalManagedMemory = GC.GetTotalMemory(false),
                WorkingSetMemory = _currentProcess.WorkingSet64,
                PrivateMemory = _currentProcess.PrivateMemorySize64,
                VirtualMemory = _currentProcess.VirtualMemorySize64,
                Gen0Collections = GC.CollectionCount(0),
                Gen1Collections = GC.CollectionCount(1),
                Gen2Collections = GC.CollectionCount(2),
                PressureLevel = _currentPressureLevel,
                Timestamp = DateTime.UtcNow
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get current memory usage");
            // Any failure reading process or GC data lands here, and the returned record has only
            // Timestamp and PressureLevel set, with other fields at their defaults, so callers get
            // a value instead of an exception.
            return new MemoryUsageInfo { Timestamp = DateTime.UtcNow, PressureLevel = _currentPressureLevel };
        }
    }

    /// <inheritdoc />
    public async Task<MemoryOptimizationResult> OptimizeAsync()
    {
        // The operation handle records a checkpoint after each step and is disposed in finally on
        // both success and failure.
        var operation = _performanceMonitor.BeginOperation("MemoryOptimization", "Memory");
        var stopwatch = Stopwatch.StartNew();
        var optimizationActions = new List<string>();
        
        try
        {
            var initialMemory = GC.GetTotalMemory(false);
            var componentsOptimized = 0;
            long totalMemoryFreed = 0;
            
            _logger.LogInformation("Starting memory optimization...");
            
            // Step 1: Component-specific optimization
            operation.RecordCheckpoint("ComponentOptimization_Start");
            
            // Components run one at a time in the bag's unspecified order; an exception from one
            // is logged and written to the actions list and the loop goes on, so
            // componentsOptimized counts only successes.
            foreach (var component in _optimizableComponents)
            {
                try
                {
                    var freedMemory = await component.OptimizeMemoryAsync();
                    // The freed amount is the component's own report, e.g. 1536 bytes adds 1536 to
                    // the total and shows as 1KB after integer division.
                    totalMemoryFreed += freedMemory;
                    componentsOptimized++;
                    
                    optimizationActions.Add($"Optimized {component.ComponentName}: {freedMemory / 1024}KB freed");
                    _logger.LogDebug("Optimized component {Component}: {FreedKB}KB freed", 
                        component.ComponentName, freedMemory / 1024);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to optimize component: {Component}", component.ComponentName);
                    optimizationActions.Add($"Failed to optimize {component.ComponentName}: {ex.Message}");
                }
            }
            
            operation.RecordCheckpoint("ComponentOptimization_Complete");
            
            // Step 2: Garbage collection
            var beforeGC = GC.GetTotalMemory(false);
            ForceGarbageCollection();
            // Passing true makes GetTotalMemory wait for collection to settle before reading, so
            // afterGC reflects the forced collection; e.g. 120MB before and 80MB after gives 40MB
            // freed.
            var afterGC = GC.GetTotalMemory(true);
            var gcFreedMemory = beforeGC - afterGC;
            
            // A zero or negative difference, which other threads allocating can cause, is not
            // counted, so this step never lowers the total.
            if (gcFreedMemory > 0)
            {
                totalMemoryFreed += gcFreedMemory;
                optimizationActions.Add($"Garbage Collection: {gcFreedMemory / 1024}KB freed");
            }
            
            operation.RecordCheckpoint("GarbageCollection_Complete");
            
            // Step 3: .NET-specific optimizations
            await OptimizeNetSpecificMemoryAsync();
            operation.RecordCheckpoint("DotNetOptimization_Complete");
            
            stopwatch.Stop();
            
            var result = new MemoryOptimizationResult
            {
                MemoryFreedBytes = totalMemoryFreed,
                ComponentsOptimized = componentsOptimized,
                OptimizationTime = stopwatch.Elapsed,
                OptimizationActions = optimizationActions.ToArray(),
                WasSuccessful = true
            };
            
            // Megabytes come from integer division, so 5.9MB freed logs as 5.
            _logger.LogInformation("Memory optimization completed: {FreedMB}MB freed in {ElapsedMs}ms, {Components} components optimized",
                totalMemoryFreed / 1024 / 1024, stopwatch.ElapsedMilliseconds, componentsOptimized);
            
            // Fire optimization completed event
            if (!_isAutomaticOptimization.Value)
            {
                OptimizationCompleted?.Invoke(this, new MemoryOptimizationEventArgs
                {
                    Result = result,
                    WasAutomatic = false
                });
            }
            
            // WasAutomatic is always false on this path; the automatic path in CheckMemoryPressure
            // raises the event itself with WasAutomatic true.
            return result;
        }
        catch (Exception ex)
        {
            // On failure MemoryFreedBytes and ComponentsOptimized are left unset, the partial
            // actions list is still returned, and no OptimizationCompleted event is raised here.
            stopwatch.Stop();
            
            _logger.LogError(ex, "Memory optimization failed");
            
            return new MemoryOptimizationResult
            {
                WasSuccessful = false,
                ErrorMessage = ex.Message,
                OptimizationTime = stopwatch.Elapsed,
                OptimizationActions = optimizationActions.ToArray()
            };
        }
        finally
        {
            // Ends the performance operation whether the run finished or threw.
            operation?.Dispose();
        }
    }

    /// <inheritdoc />
    public void ForceGarbageCollection(int generation = -1)
    {
        using var operation = _performanceMonitor.BeginOperation("ForceGC", "Memory");
        
        // The default -1 selects a full collection followed by finalizers; any other value goes to
        // GC.Collect(generation), which throws for negative values such as -2.
        if (generation == -1)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect(); // Second pass to clean up finalized objects
        }
        else
        {
            GC.Collect(generation);
        }
        
        // Logs "all" for -1 and the generation number otherwise.
        _logger.LogDebug("Forced garbage collection (generation: {Generation})", 
            generation == -1 ? "all" : generation.ToString());
    }

    /// <inheritdoc />
    public void SetMemoryPressure(MemoryPressureLevel level)
    {
        // Setting the level it already holds returns without logging, raising the event or
        // notifying components.
        if (level != _currentPressureLevel)
        {
            var previousLevel = _currentPressureLevel;
            _currentPressureLevel = level;
            
            // Unlike CheckMemoryPressure, the event raised below reports managed heap bytes from
            // GC.GetTotalMemory as CurrentMemoryUsage, not working set, and this path calls
            // HandleMemoryPressureChange instead of starting an optimization.
            _logger.LogInformation("Memory pressure level changed: {Previous} → {Current}", previousLevel, level);
            
            // Fire pressure changed event
            MemoryPressureChanged?.Invoke(this, new MemoryPressureEventArgs
            {
                PreviousLevel = previousLevel,
                CurrentLevel = level,
                CurrentMemoryUsage = GC.GetTotalMemory(false),
                Reason = "Manual pressure level change"
            });
            
            // React to pressure change
            HandleMemoryPressureChange(level);
        }
    }

    /// <inheritdoc />
    public async Task StartMemoryMonitoringAsync()
    {
        // Only sets the flag; the timer has run since construction, so checking begins at the next
        // tick, within 10 seconds.
        _isMonitoring = true;
        _logger.LogInformation("Started memory monitoring");
        await Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task StopMemoryMonitoringAsync()
    {
        // Ticks keep firing but return at once, and the current pressure level is left as it was.
        _isMonitoring = false;
        _logger.LogInformation("Stopped memory monitoring");
        await Task.CompletedTask;
    }

    /// <inheritdoc />
    public void RegisterOptimizableComponent(IMemoryOptimizable component)
    {
        // There is no duplicate check, so registering the same component twice makes it optimized
        // and notified twice per run.
        _optimizableComponents.Add(component);
        _logger.LogDebug("Registered optimizable component: {Component}", component.ComponentName);
    }

    /// <inheritdoc />
    public void UnregisterOptimizableComponent(IMemoryOptimizable component)
    {
        // ConcurrentBag doesn't support removal, so unregistration is only logged
        _logger.LogDebug("Unregistered optimizable component: {Component}", component.ComponentName);
    }

    /// <summary>
    /// Timer callback to check memory pressure
    /// </summary>
    private void CheckMemoryPressure(object? state)
    {
        // Every tick before StartMemoryMonitoringAsync or after StopMemoryMonitoringAsync ends
        // here.
        if (!_isMonitoring)
            return;

        try
        {
            var usage = GetCurrentUsage();
            // Megabytes are for logging only; the level decision below uses raw bytes.
            var workingSetMB = usage.WorkingSetMemory / 1024 / 1024;
            var managedMB = usage.TotalManagedMemory / 1024 / 1024;
            
            _logger.LogDebug("Memory usage: Working Set={0}MB, Managed={1}MB, Pressure={2}", 
                workingSetMB, managedMB, _currentPressureLevel);
            
            // Record memory usage in performance monitor
            _performanceMonitor.RecordMemoryUsage(usage.WorkingSetMemory, "WorkingSet");
            _performanceMonitor.RecordMemoryUsage(usage.TotalManagedMemory, "Managed");
            
            // Determine pressure level based on working set
            var newPressureLevel = DetermineMemoryPressureLevel(usage.WorkingSetMemory);
            
            // A level set through SetMemoryPressure is replaced at the next tick whenever the
            // working set maps to a different level.
            if (newPressureLevel != _currentPressureLevel)
            {
                var previousLevel = _currentPressureLevel;
                _currentPressureLevel = newPressureLevel;
                
                _logger.LogWarning("Memory pressure changed: {Previous} → {Current} (Working Set: {WorkingSetMB}MB)",
                    previousLevel, newPressureLevel, workingSetMB);
                
                // Fire pressure changed event
                MemoryPressureChanged?.Invoke(this, new MemoryPressureEventArgs
                {
                    PreviousLevel = previousLevel,
                    CurrentLevel = newPressureLevel,
                    CurrentMemoryUsage = usage.WorkingSetMemory,
                    Reason = "Automatic monitoring detected pressure change"
                });
                
                // Automatically trigger optimization for high pressure
                if (newPressureLevel >= MemoryPressureLevel.High)
                {
                    // Fire-and-forget on the thread pool, so the timer callback returns without
                    // waiting. One run starts per change into High or Critical, not per tick:
                    // 450MB to 520MB moves Medium to High and starts a run, 530MB next tick stays
                    // High and starts none, and a drop from Critical to High also starts one.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // OptimizeAsync skips its own OptimizationCompleted for this run, so
                            // subscribers receive one event for each automatic run.
                            _isAutomaticOptimization.Value = true;
                            // Setting the AsyncLocal inside this Task.Run lambda confines it to
                            // this task's execution context, so it flows into OptimizeAsync but
                            // not to other callers.
                            var result = await OptimizeAsync();
                            OptimizationCompleted?.Invoke(this, new MemoryOptimizationEventArgs
                            {
                                Result = result,
                                WasAutomatic = true
                            });
                        }
                        catch (Exception ex)
                        {
                            // OptimizeAsync returns most failures as results, so this catch mostly
                            // covers exceptions thrown by OptimizationCompleted handlers or by
                            // OptimizeAsync before its try block.
                            _logger.LogError(ex, "Auto-optimization failed");
                        }
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed so the timer keeps ticking.
            _logger.LogError(ex, "Error checking memory pressure");
        }
    }

    /// <summary>
    /// Determines memory pressure level based on current usage
    /// </summary>
    private MemoryPressureLevel DetermineMemoryPressureLevel(long workingSetBytes)
    {
        // Checked from highest to lowest: a 450MB working set (471,859,200 bytes) is below 800MB
        // and 500MB but at or above 300MB, so it is Medium.
        if (workingSetBytes >= _criticalPressureThreshold)
            return MemoryPressureLevel.Critical;
        if (workingSetBytes >= _highPressureThreshold)
            return MemoryPressureLevel.High;
        if (workingSetBytes >= _mediumPressureThreshold)
            return MemoryPressureLevel.Medium;
        
        return MemoryPressureLevel.Normal;
    }

    /// <summary>
    /// Handles memory pressure changes by notifying optimizable components
    /// </summary>
    private void HandleMemoryPressureChange(MemoryPressureLevel level)
    {
        // Runs in the background and returns at once; levels below High do nothing, and components
        // are awaited one by one, with a failing one logged and skipped.
        _ = Task.Run(async () =>
        {
            if (level >= MemoryPressureLevel.High)
            {
                // Notify all optimizable components of low memory
                foreach (var component in _optimizableComponents)
                {
                    try
                    {
                        await component.HandleLowMemoryAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Component {Component} failed to handle low memory", component.ComponentName);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Performs optimizations specific to .NET runtime
    /// </summary>
    private async Task OptimizeNetSpecificMemoryAsync()
    {
        // Runs on a pool thread. CompactOnce makes the next blocking full collection compact the
        // large object heap, after which the runtime resets the mode; since this follows step 2's
        // collections in OptimizeAsync, it applies to a later collection.
        await Task.Run(() =>
        {
            // Compact the large object heap on the next blocking collection
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = 
                System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            
            // Check if server GC is enabled
            if (System.Runtime.GCSettings.IsServerGC)
            {
                _logger.LogDebug("Server GC detected - applying server-specific optimizations");
            }
        });
    }

    /// <summary>
    /// Disposes the memory manager and cleans up resources
    /// </summary>
    public void Dispose()
    {
        // Disposing the timer first means no new tick starts reading the Process disposed next,
        // though a tick already running may still be in progress.
        _memoryMonitorTimer?.Dispose();
        _currentProcess?.Dispose();
        
        _logger.LogInformation("Memory Manager disposed");
    }
}
