/*
 * Contract to download an upgrade measured against a local version, fetch a missing package and
 * apply a pending update.
 */
using System;

namespace Velnelor.Desktop.Core.AutoUpdate
{
    public interface IAutoUpdater
    {
        void DownloadUpgradeIfAvailable(Version localVersion, bool useAsync);
        string DownloadMissingPackage();
        void PerformUpdateIfNeeded();
    }
}
