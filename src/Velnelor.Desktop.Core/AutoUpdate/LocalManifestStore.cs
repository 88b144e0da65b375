/*
 * Saves the most recently downloaded update manifest as JSON in one configured file under the
 * auto-update temp folder, and reads it back. AutoUpdaterBase writes it after a successful
 * download. It compares that stored version to decide whether a newer remote package still needs
 * fetching.
 */
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	public class LocalManifestStore : IStoreLocalManifest
	{
		private readonly IFileSystemWrapper _fileSystemWrapper;
		private readonly IConfiguration _configuration;

		public LocalManifestStore(IFileSystemWrapper fileSystemWrapper, IConfiguration configuration)
		{
			this._fileSystemWrapper = fileSystemWrapper;
			this._configuration = configuration;
		}

		public void StoreDownloadedManifest(UpdateManifest manifest)
		{
			var filePath = Path.Combine(this._configuration.AutoUpdateTempFolder, this._configuration.AutoUpdateManifestFileName);

			// Overwrites the file, so only the latest downloaded manifest is kept.
			this._fileSystemWrapper.WriteAllText(filePath, manifest.ToJson());
		}

		public Version StoredManifestVersionFor(OperatingSystemTypes systemType)
		{
			var updateManifest = this.Get();

            return updateManifest is null ? null : new Version(updateManifest.GetVersionStringFor(systemType));
		}

        public UpdateManifest Get()
        {
			var filePath = Path.Combine(this._configuration.AutoUpdateTempFolder, this._configuration.AutoUpdateManifestFileName);

			// A missing file yields null instead of a read error, meaning nothing has been
			// downloaded yet.
			string pathIfAvailable = !this._fileSystemWrapper.FileExists(filePath)
				? null
				: filePath;

			return string.IsNullOrEmpty(pathIfAvailable)
				? null
				: this._fileSystemWrapper.ReadAllText(pathIfAvailable).FromJson<UpdateManifest>();
		}
    }
}
