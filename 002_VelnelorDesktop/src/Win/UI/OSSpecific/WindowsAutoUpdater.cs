using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// AutoUpdaterBase downloads a newer installer into AutoUpdateTempFolder and keeps its manifest
/// there. At the next start (ApplicationSession.Start, release builds) PerformUpdateIfNeeded runs
/// that installer, with the arguments the configuration builds, when its version is newer than this
/// program, and then quits so that the installer can replace the program.
/// </summary>
public class WindowsAutoUpdater : AutoUpdaterBase
{
    private readonly IStoreLocalManifest _localManifestStore;
    private readonly IVersionProvider _versionProvider;
    private readonly ITerminator _terminator;

    public WindowsAutoUpdater(IUpdateManifestRetriever updateManifestRetriever, IUpdatePackageDownloader updatePackageDownloader,
        IMessageHub messageHub, IVelnelorDesktopLogger logger, IConfiguration configuration, IStoreLocalManifest localManifestStore,
        IVersionProvider versionProvider, ITerminator terminator)
        : base(updateManifestRetriever, updatePackageDownloader, messageHub, logger, configuration, localManifestStore)
    {
        _localManifestStore = localManifestStore;
        _versionProvider = versionProvider;
        _terminator = terminator;
    }

    public override void PerformUpdateIfNeeded()
    {
        var systemType = Configuration.GetOsType();
        var storedVersion = _localManifestStore.StoredManifestVersionFor(systemType);
        if (storedVersion == null || storedVersion <= new System.Version(_versionProvider.ApplicationFileVersion))
        {
            return;
        }

        // UpdatePackageDownloader stages the package as AutoUpdatePackageFileName plus the
        // package's own extension.
        var extension = Path.GetExtension(_localManifestStore.Get().GetPackageStringFor(systemType));
        var packagePath = Path.Combine(Configuration.AutoUpdateTempFolder, Configuration.AutoUpdatePackageFileName + extension);
        if (!File.Exists(packagePath))
        {
            Log.LogWarning("Update {Version} is known but its package {Path} is missing", storedVersion, packagePath);
            return;
        }

        Log.LogInformation("Installing update {Version} from {Path}", storedVersion, packagePath);
        var arguments = Configuration.ArgumentsStringForAutoUpdate();
        Process.Start(systemType == OperatingSystemTypes.WinExe
            ? new ProcessStartInfo(packagePath, arguments)
            : new ProcessStartInfo("msiexec", $"/i \"{packagePath}\" {arguments}"));
        _terminator.Terminate();
    }
}
