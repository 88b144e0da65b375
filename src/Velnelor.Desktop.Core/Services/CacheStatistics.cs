namespace Velnelor.Desktop.Core.Services
{
    /// <summary>
    /// A snapshot of IAsyncCacheService: entries held (expired ones included until maintenance
    /// removes them) and the lookups that found or missed a live value.
    /// </summary>
    public class CacheStatistics
    {
        public int EntryCount { get; set; }
        public int ExpiredEntryCount { get; set; }
        public long HitCount { get; set; }
        public long MissCount { get; set; }

        public double HitRatio => HitCount + MissCount == 0 ? 0 : (double)HitCount / (HitCount + MissCount);
    }
}
