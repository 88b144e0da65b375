using System;
using AppKit;
using Foundation;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.AutoUpdate;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// Checking and downloading are the shared part; installing opens the downloaded installer package
/// once its version is newer than this app. The installer closes the app, replaces it and opens the
/// new one.
/// </summary>
public class MacAutoUpdater : AutoUpdaterBase
{
    private readonly IVersionProvider _versionProvider;

    public MacAutoUpdater(IUpdateManifestRetriever updateManifestRetriever, IUpdatePackageDownloader updatePackageDownloader, IMessageHub messageHub, IVelnelorDesktopLogger logger, IConfiguration configuration, IStoreLocalManifest localManifestStore, IVersionProvider versionProvider)
        : base(updateManifestRetriever, updatePackageDownloader, messageHub, logger, configuration, localManifestStore)
    {
        _versionProvider = versionProvider;
    }

    public override void PerformUpdateIfNeeded()
    {
        if (!Configuration.AutoUpdateEnabled)
        {
            return;
        }

        var packagePath = GetStagedPackageNewerThan(new Version(_versionProvider.ApplicationFileVersion));
        if (packagePath == null)
        {
            return;
        }

        Log.LogInformation("Installing update {0}", packagePath);
        NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromFilename(packagePath));
    }
}
