/*
 * Declares a record of documents being downloaded or uploaded. Entries are added from a
 * DesktopFile with a temporary path, or, for uploads, from a link, name, path and two sizes. They
 * are removed by their self link Uri.
 */
using System;
using System.Collections.Generic;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.UI.Traffic
{
	public interface ITrafficCounter
	{
		IEnumerable<DesktopDocumentForTraffic> DownloadingDocuments { get; }
		IEnumerable<DesktopDocumentForTraffic> UploadingDocuments { get; }

		void AddDownloadingTrafficInfoFor(DesktopFile file, string tempFilePath);
		void RemoveDownloadingUri(Uri selfLink);
		void AddUploadingTrafficInfoFor(DesktopFile file, string tempFilePath);
		void RemoveUploadingUri(Uri selfLink);
		bool IsUriInTraffic(Uri url);
		void AddUploadingTrafficInfoFor(Uri selfLink,
			string fileName,
			string filePath,
			long sizeOnVelnelor,
			long sizeOnDisk);
	}
}
