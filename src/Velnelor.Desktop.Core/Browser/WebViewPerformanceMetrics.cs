/*
 * Holds web view memory, connection, load-time and cache figures plus a LastUpdated timestamp; it
 * computes nothing itself.
 */
using System;

namespace Velnelor.Desktop.Core.Browser;

public class WebViewPerformanceMetrics
{
    public long MemoryUsage { get; set; }
    public int ActiveConnections { get; set; }
    public double AverageLoadTime { get; set; }
    public int CacheHitRatio { get; set; }
    public DateTime LastUpdated { get; set; }
}
