/*
 * Deserialized update manifest with per-platform installer locations, version strings and jitter
 * arrays. The two lookup methods map an operating system type to the package and version fields
 * that apply to it.
 */
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	public class UpdateManifest
	{
		public string InstallerWin32Msi { get; set; }
		public string InstallerWin64Msi { get; set; }
		public string PackageOSX { get; set; }
		public string CmdArgs { get; set; }
		public string VersionMac { get; set; }
		public string VersionWindows { get; set; }
		public string InstallerWinExe { get; set; }
		public string InstallerOSX { get; set; }
		public int[] JitterForPushReconnect { get; set; }
		public int[] JitterForApiSaturation { get; set; }
		public int[] JitterForMetaDataUpdate { get; set; }

		public string GetPackageStringFor(OperatingSystemTypes systemType)
		{
			var path = string.Empty;

			switch (systemType)
			{
				case OperatingSystemTypes.OSX:
					{
						// macOS prefers InstallerOSX and falls back to PackageOSX only when the
						// installer entry is null.
						path = InstallerOSX ?? PackageOSX;

						break;
					}

				case OperatingSystemTypes.Win32Bit:
					{
						path = InstallerWin32Msi;

						break;
					}

				case OperatingSystemTypes.Win64Bit:
					{
						path = InstallerWin64Msi;

						break;
					}

				case OperatingSystemTypes.WinExe:
					{
						path = InstallerWinExe;

						break;
					}
			}

			return path;
		}

		public string GetVersionStringFor(OperatingSystemTypes systemType)
		{
			switch (systemType)
			{
				case OperatingSystemTypes.OSX:
					return VersionMac;
				case OperatingSystemTypes.Win32Bit:
				case OperatingSystemTypes.Win64Bit:
				case OperatingSystemTypes.WinExe:
					// All three Windows types share VersionWindows, while their package fields
					// differ.
					return VersionWindows;
				default:
					// Unmatched types get an empty string, and callers that build a Version from
					// it get an exception.
					return string.Empty;
			}
		}
	}
}
