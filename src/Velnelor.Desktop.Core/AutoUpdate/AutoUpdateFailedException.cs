/*
 * Exception that records which auto-update stage failed and appends it to the message: "Download
 * of update failed" with PackageDownload becomes "Download of update failed [Reason:
 * PackageDownload]".
 */
using System;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	[Serializable]
	public class AutoUpdateFailedException : Exception
	{
		public enum FailureType
		{
			ManifestRetrieving,
			PackageDownload,
			PackageUnzip
		}

		public AutoUpdateFailedException(FailureType failure, string message, Exception innerException) : base($"{message} [Reason: {failure}]", innerException)
		{
			Failure = failure;
		}

		public FailureType Failure { get; private set; }
	}
}
