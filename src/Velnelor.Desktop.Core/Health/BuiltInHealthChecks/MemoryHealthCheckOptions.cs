/*
 * Default thresholds, in megabytes, for a memory health check: working-set limits rise from low to
 * critical, while available-memory limits fall as severity rises.
 */
namespace Velnelor.Desktop.Core.Health.BuiltInHealthChecks;

public class MemoryHealthCheckOptions
{
	public long LowWorkingSetThresholdMB { get; set; } = 500L;

	public long MediumWorkingSetThresholdMB { get; set; } = 1000L;

	public long HighWorkingSetThresholdMB { get; set; } = 1500L;

	public long CriticalWorkingSetThresholdMB { get; set; } = 2000L;

	/// <summary>
	/// Available memory has only medium, high and critical levels, with no low level.
	/// </summary>
	public long MediumAvailableMemoryThresholdMB { get; set; } = 1000L;

	public long HighAvailableMemoryThresholdMB { get; set; } = 500L;

	public long CriticalAvailableMemoryThresholdMB { get; set; } = 200L;
}
