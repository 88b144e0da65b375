/*
 * Contract to store a downloaded update manifest, read it back, and look up the stored version for
 * each operating system type.
 */
using System;
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Core.AutoUpdate
{
    public interface IStoreLocalManifest
    {
        void StoreDownloadedManifest(UpdateManifest manifest);
        Version StoredManifestVersionFor(OperatingSystemTypes systemType);
        UpdateManifest Get();
    }
}
