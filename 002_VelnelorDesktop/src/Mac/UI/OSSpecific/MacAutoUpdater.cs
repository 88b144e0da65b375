using System;
using System.IO;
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
    private readonly IStoreLocalManifest _localManifestStore;
    private readonly IVersionProvider _versionProvider;

    public MacAutoUpdater(IUpdateManifestRetriever updateManifestRetriever, IUpdatePackageDownloader updatePackageDownloader, IMessageHub messageHub, IVelnelorDesktopLogger logger, IConfiguration configuration, IStoreLocalManifest localManifestStore, IVersionProvider versionProvider)
        : base(updateManifestRetriever, updatePackageDownloader, messageHub, logger, configuration, localManifestStore)
    {
        _localManifestStore = localManifestStore;
        _versionProvider = versionProvider;
    }

    public override void PerformUpdateIfNeeded()
    {
        var manifest = _localManifestStore.Get();
        if (!Configuration.AutoUpdateEnabled || manifest == null)
        {
            return;
        }

        var systemType = Configuration.GetOsType();
        // The downloader stages the package under the configured name with the package's extension.
        var packagePath = Path.Combine(Configuration.AutoUpdateTempFolder,
            Configuration.AutoUpdatePackageFileName + Path.GetExtension(manifest.GetPackageStringFor(systemType)));
        if (!File.Exists(packagePath) ||
            new Version(manifest.GetVersionStringFor(systemType)) <= new Version(_versionProvider.ApplicationFileVersion))
        {
            return;
        }

        Log.LogInformation("Installing update {0}", packagePath);
        NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromFilename(packagePath));
    }
}
