using System.Diagnostics;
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
    private readonly IVersionProvider _versionProvider;
    private readonly ITerminator _terminator;

    public WindowsAutoUpdater(IUpdateManifestRetriever updateManifestRetriever, IUpdatePackageDownloader updatePackageDownloader,
        IMessageHub messageHub, IVelnelorDesktopLogger logger, IConfiguration configuration, IStoreLocalManifest localManifestStore,
        IVersionProvider versionProvider, ITerminator terminator)
        : base(updateManifestRetriever, updatePackageDownloader, messageHub, logger, configuration, localManifestStore)
    {
        _versionProvider = versionProvider;
        _terminator = terminator;
    }

    public override void PerformUpdateIfNeeded()
    {
        var packagePath = GetStagedPackageNewerThan(new System.Version(_versionProvider.ApplicationFileVersion));
        if (packagePath == null)
        {
            return;
        }

        Log.LogInformation("Installing update from {Path}", packagePath);
        var arguments = Configuration.ArgumentsStringForAutoUpdate();
        Process.Start(Configuration.GetOsType() == OperatingSystemTypes.WinExe
            ? new ProcessStartInfo(packagePath, arguments)
            : new ProcessStartInfo("msiexec", $"/i \"{packagePath}\" {arguments}"));
        _terminator.Terminate();
    }
}
