/*
 * Compares a remote update manifest with the running version and a locally stored manifest. When
 * the remote version is newer than both, it downloads the package and reports the outcome on the
 * message hub. Exceptions in the check become an UpdateFailedEvent tagged with the stage reached,
 * and none reaches the caller. GetStagedPackageNewerThan later reads the manifest stored after a
 * download to find the staged package.
 */
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Logging;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	public class AutoUpdaterBase : IAutoUpdater
	{
		protected readonly ILogger Log;
		private readonly IUpdateManifestRetriever _updateManifestRetriever;
		private readonly IUpdatePackageDownloader _updatePackageDownloader;
		private readonly IMessageHub _messageHub;
		protected readonly IConfiguration Configuration;
		private readonly IStoreLocalManifest _localManifestStore;

		public AutoUpdaterBase(IUpdateManifestRetriever updateManifestRetriever, IUpdatePackageDownloader updatePackageDownloader, IMessageHub messageHub, IVelnelorDesktopLogger logger, IConfiguration configuration, IStoreLocalManifest localManifestStore)
		{
			_updateManifestRetriever = updateManifestRetriever;
			_updatePackageDownloader = updatePackageDownloader;
			_messageHub = messageHub;
			Configuration = configuration;
			_localManifestStore = localManifestStore;
			Log = logger.GetLog<AutoUpdaterBase>();
		}

		public virtual void DownloadUpgradeIfAvailable(Version localVersion, bool useAsync)
		{
			var systemType = Configuration.GetOsType();

			if (!Configuration.AutoUpdateEnabled)
				return;

			Log.LogDebug("Auto update is enabled, trying to upgrade...");

			if (useAsync)
			{
				Log.LogDebug("Auto update will happen asynchronously...");

				// Fire-and-forget, so the method returns before the check runs. Failures reach
				// subscribers as events published by the check itself, not through this task.
				Task.Factory.StartNew(() => BeginUpgradeCheckAndInstall(localVersion, systemType));
			}
			else
				BeginUpgradeCheckAndInstall(localVersion, systemType);
		}

		public virtual string DownloadMissingPackage()
		{
			return string.Empty;
		}

		private void BeginUpgradeCheckAndInstall(Version localVersion, OperatingSystemTypes systemType)
		{
            // Stage reported by the catch block. It stays ManifestRetrieving through version
            // parsing and switches to PackageDownload just before the download, so a bad version
            // string and a failed download are reported differently.
            AutoUpdateFailedException.FailureType failureType = AutoUpdateFailedException.FailureType.ManifestRetrieving;

            try
			{
				var updateManifest = _updateManifestRetriever.Get();
				
				// The retriever turns network and parse errors into null, so those failures are
				// only logged here and publish no UpdateFailedEvent.
				if (updateManifest == null)
				{
					Log.LogWarning("Update manifest unavailable, skipping version check");
					return;
				}
				
				// new Version throws on the empty string that GetVersionStringFor returns for an
				// unmatched OS type; the catch reports that as ManifestRetrieving.
				var remoteVersion = new Version(updateManifest.GetVersionStringFor(systemType));
				var storedVersion = this._localManifestStore.StoredManifestVersionFor(systemType);

				Log.LogDebug("Retrieved manifest:{0} remoteVersion:{1} localVersion:{2}", updateManifest.ToJson(), remoteVersion, localVersion);
				Log.LogDebug("storedVersion null:{0} remote manifest:{1} storedVersion:{2}", storedVersion == null, remoteVersion, storedVersion);

				// Example: with running 1.2 and remote 1.3, a stored 1.3 skips the download
				// because that package was already fetched; a stored null or 1.2.5 downloads.
				if (remoteVersion > localVersion && (storedVersion == null || remoteVersion > storedVersion))
				{
					var packageUri = updateManifest.GetPackageStringFor(systemType);
					Log.LogDebug("Package to download: {0}", packageUri);

					failureType = AutoUpdateFailedException.FailureType.PackageDownload;
					Log.LogDebug("Starting download");

					string downloadPath = _updatePackageDownloader.Download(packageUri);
					// Written only after Download returns, so a failed download keeps the old
					// stored version and the next check tries again.
					this._localManifestStore.StoreDownloadedManifest(updateManifest);

					Log.LogDebug("Publishing UpdateAvailableEvent for package {0} (v. {1}) at path {2}", packageUri, remoteVersion, downloadPath);
					_messageHub.PublishAsync(new UpdateAvailableEvent(this, updateManifest, downloadPath));
				}
				else
				{
					Log.LogDebug("Already on latest version.");
				}
			}
			catch (Exception ex)
			{
				// Each exception is wrapped with the current stage and published synchronously,
				// and none is rethrown.
				_messageHub.Publish(new UpdateFailedEvent(this, ex, failureType, "Download of update failed"));
			}
		}

		/// <summary>
		/// The package downloaded for the stored manifest, when that manifest is newer than the
		/// running version; null when there is none or its file is missing.
		/// </summary>
		protected string GetStagedPackageNewerThan(Version currentVersion)
		{
			var systemType = Configuration.GetOsType();
			var manifest = _localManifestStore.Get();
			// A stored version equal to the running one does not count as newer: running 2.0 with
			// stored 2.0 returns null.
			if (manifest == null || new Version(manifest.GetVersionStringFor(systemType)) <= currentVersion)
			{
				return null;
			}

			// UpdatePackageDownloader stages the package as AutoUpdatePackageFileName plus the
			// package's own extension.
			var packagePath = Path.Combine(Configuration.AutoUpdateTempFolder,
				Configuration.AutoUpdatePackageFileName + Path.GetExtension(manifest.GetPackageStringFor(systemType)));
			if (!File.Exists(packagePath))
			{
				Log.LogWarning("An update is known but its package {Path} is missing", packagePath);
				return null;
			}

			return packagePath;
		}

		public virtual void PerformUpdateIfNeeded()
		{
			throw new NotImplementedException("Please implement platform specific implementation");
		}
	}
}
