/*
 * Manages the local store of downloaded document content. Each download gets its own GUID-named
 * directory under the configured store folder. It is written under a temporary name, then moved to
 * its final name, and its location and content fields are saved to the metadata store.
 * DownloadIfNeeded compares the local record with the server document to decide whether to
 * download, and updates the traffic counter and UI afterwards. Deletion works on whole
 * per-download directories together with their metadata.
 */
using System;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.UI.Traffic;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core
{
	public class ContentManager
		: IContentManager
	{
		/// <summary>
		/// Temporary name for content still being downloaded. HasFilePathAndDocumentOnDisk treats a
		/// record whose FileName equals it as not on disk.
		/// </summary>
		public const string TempFileName = "1.1";

		private readonly IFileSystemWrapper _fileSystemWrapper;
		private readonly IMetaDataStore _metaDataStore;
		private readonly IContentHashGenerator _contentHashGenerator;
		private readonly ITrafficCounter _trafficCounter;
		private readonly ILogger _log;
		private readonly string _fileStoreFolderPath;
		private readonly int _maxFilePathLength;
		private readonly string _avatarPath;
		private readonly IMessageHub _tinyMessengerHub;
		private readonly IAvatarModule _avatarModule;

		public ContentManager(IConfiguration configuration, IVelnelorDesktopLogger logger, IFileSystemWrapper fileSystemWrapper, IMetaDataStore metaDataStore, IContentHashGenerator contentHashGenerator, ITrafficCounter trafficCounter, IMessageHub tinyMessengerHub, IAvatarModule avatarModule)
		{
			_fileSystemWrapper = fileSystemWrapper;
			_metaDataStore = metaDataStore;
			_contentHashGenerator = contentHashGenerator;
			_trafficCounter = trafficCounter;
			_tinyMessengerHub = tinyMessengerHub;
			_avatarModule = avatarModule;
			_log = logger.GetLog<ContentManager>();
			_fileStoreFolderPath = configuration.FileStoreFolderPath;
			_maxFilePathLength = configuration.MaxFilePathLength;
			_avatarPath = configuration.AvatarStorePath;
		}

		/// <summary>
		/// Copies the content to newFilePath and repoints the record at the copy, stamping the
		/// current UTC time. The source file stays in place.
		/// </summary>
		public void CopyContentFor(DesktopFile file, string newFilePath, ILocalEventStore localEventsStore, Document document)
		{
			_fileSystemWrapper.CopyFile(file.FilePath, newFilePath);
			file.DateWrittenToDiskOnDownload = DateTime.UtcNow;
			SetPathAndSaveFileLocation(file, newFilePath);
		}

		/// <summary>
		/// Delete all the content directories on disk that do not contain any of the excluded files
		/// </summary>
		/// <param name="excludedFiles">Full file paths</param>
		/// <returns>paths to directories that were kept or could not be deleted</returns>
		public List<string> DeleteAllExcept(IEnumerable<string> excludedFiles)
		{
			var nonDeletedFiles = new List<string>();
			var excluded = excludedFiles.ToArray();
			var directories = _fileSystemWrapper.EnumerateDirectories(_fileStoreFolderPath).ToArray();

			foreach (var directory in directories)
			{
				// A directory is kept if any excluded path starts with it; for example,
				// C:\store\abc is kept when C:\store\abc\report.docx is excluded. Directories that
				// fail to delete also land in the returned list.
				if (excluded.Any(path => path.StartsWith(directory)))
				{
					nonDeletedFiles.Add(directory);
					continue;
				}

				DeleteDirectoryAndIgnoreException(directory, nonDeletedFiles);
			}

			return nonDeletedFiles.Distinct().ToList();
		}

		/// <summary>
		/// Nothing is excluded, so this tries to delete every content directory, flushes all
		/// metadata through empty exclusion lists and deletes every avatar file.
		/// </summary>
		public void Purge()
		{
			DeleteAllExcept(new List<string>());
			_metaDataStore.FlushExcept(new List<string>(), new List<string>());
			foreach (var filesystemFile in _fileSystemWrapper.EnumerateFiles(_avatarPath))
				_fileSystemWrapper.DeleteFile(filesystemFile.FilePath);
		}

		/// <summary>
		/// Stops at the first version with unprocessed local changes. Versions handled earlier in
		/// the loop are already deleted and flushed by then, and the document-level metadata is
		/// kept. That metadata is flushed only when no version has changes.
		/// </summary>
		public void DeleteDocumentAndMetaDataIfNoEvents(Uri documentUri, ILocalEventStore localEventsStore)
		{
			var desktopFiles = _metaDataStore.GetDesktopFilesFor(documentUri);

			var nonDeletedFiles = new List<string>();
			// Iterates a materialized list, so the loop runs over a fixed set while metadata is
			// flushed inside it.
			foreach (DesktopFile desktopFile in desktopFiles.ToList())
			{
				if (localEventsStore.HasUnprocessedChangesForFilePath(desktopFile.FilePath))
				{
					_log.LogDebug("Not deleting doc Uri {0} as changes found for version {1} at {2}", documentUri, desktopFile.Version, desktopFile.FilePath);
					return;
				}
				// Removes the version's whole per-download directory. A failed deletion is logged
				// and the loop continues.
				DeleteDirectoryAndIgnoreException(desktopFile.FolderPath(), nonDeletedFiles);

				_metaDataStore.FlushDesktopMetadata(desktopFile.FilePath);
			}
			_metaDataStore.FlushVelnelorMetadata(documentUri);
		}


		/// <summary>
		/// Returns true when the local copy already matches the document, so nothing was
		/// downloaded, and false when this call downloaded it. After a download the URI leaves the
		/// traffic counter and a UISaveEvent is published.
		/// </summary>
		public bool DownloadIfNeeded(DesktopFile desktopFile, Document document, IVelnelorApiFacade apiCaller, ILocalEventStore localEventsStore, DownloadReasonTypes reason)
		{
			bool fileIsOnDisk = HasFilePathAndDocumentOnDisk(desktopFile, document);
			if (!fileIsOnDisk)
			{
				_log.LogDebug(string.Format("Document {0} NOT on disk. Downloading. Desktop:Version {1} FilePath:{2} - FN:{3} Size {6} Velnelor:Version {4} Filename {5} size {7}",
					desktopFile.SelfLink,
					desktopFile.Version,
					desktopFile.FilePath,
					desktopFile.ContentFileName,
					document.Version,
					document.FileName,
					desktopFile.SizeInBytesOnDiskOnDownload,
					document.Size));
				desktopFile = DownloadContentAndSaveFor(desktopFile, apiCaller, localEventsStore, document, reason);
				_trafficCounter.RemoveDownloadingUri(desktopFile.SelfLink);
				_tinyMessengerHub.Publish(new UISaveEvent(desktopFile.SelfLink));
			}
			return fileIsOnDisk;
		}

		/// <summary>
		/// Gets a new unique file path in the file store, creating its containing directory
		/// </summary>
		public string GetNewUniqueFilePathFor(string fileName)
		{
			// A new GUID per call gives each file its own directory, so equal file names never
			// collide and cleanup can delete per directory.
			var uniqueDirectory = Guid.NewGuid().ToString();
			var fileContainingDirectory = Path.Combine(_fileStoreFolderPath, uniqueDirectory);
			if (!_fileSystemWrapper.DirectoryExists(fileContainingDirectory))
			{
				_fileSystemWrapper.CreateDirectory(fileContainingDirectory);
			}

			var correctedFileName = fileName;
			_log.LogDebug($"Filename:{fileName} corrected:{correctedFileName} ");
			var extension = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
			return NormalizeFilePathForOsMaxFileLength(Path.Combine(fileContainingDirectory, correctedFileName), extension);
		}

		/// <summary>
		/// Computes the content hash of the file and updates its content fields in the metadata store
		/// </summary>
		public void SetContentHash(DesktopFile desktopFile)
		{
			// The file at FilePath must exist. The hash is set on the record before its content
			// fields are saved.
			var contentHash = _contentHashGenerator.GetContentHash(desktopFile.FilePath);
			desktopFile.ContentHash = contentHash;
			var fileInformation = _fileSystemWrapper.GetFileInfo(desktopFile.FilePath);
			_metaDataStore.UpdateFileContentsFields(desktopFile, fileInformation);
		}

		public bool HasFilePathAndDocumentOnDisk(string filePath)
		{
			return (!string.IsNullOrWhiteSpace(filePath) && _fileSystemWrapper.FileExists(filePath));
		}

		public void CancelDownloadOnTrafficCounter(Uri documentUri)
		{
			_trafficCounter.RemoveDownloadingUri(documentUri);
		}

		/// <summary>
		/// Download the latest version to disk and tells the traffic counter
		/// Assigns a new uniquely generated file path
		/// Does not attempt to delete the old path but just orphans it.
		/// </summary>
		/// <exception cref="ArgumentException">If the document does not have a ContentLink</exception>
		internal DesktopFile DownloadContentAndSaveFor(DesktopFile file, IVelnelorApiFacade apiCaller,
			ILocalEventStore localEventsStore, Document document, DownloadReasonTypes reason = default)
		{
			var finalPath = GetNewUniqueFilePathFor(document.FileName.StripInvalidFileChars());
			var tempFilePath = Path.Combine(Path.GetDirectoryName(finalPath), TempFileName);

			// The record is saved pointing at the temporary path before downloading, so the
			// metadata names the temporary file until the move below.
			SetPathAndSaveFileLocation(file, tempFilePath);

			_trafficCounter.AddDownloadingTrafficInfoFor(file, tempFilePath);

			if (document.ContentLink == null) throw new ArgumentException("Null content link for document " + document.SelfLink);

			_log.LogInformation("Downloading document ({0}) to disk at: {1}", document.ContentLink, tempFilePath);
			_avatarModule.GetAvatar(document.ContentLink, tempFilePath, null, reason);
			_log.LogInformation("Moving from ({0}) to : {1}", tempFilePath, finalPath);
			// The move happens only after the content is fetched, so the final name appears only
			// for a completed download.
			_fileSystemWrapper.MoveFile(tempFilePath, finalPath);
			file.SetFilePath(finalPath);
			// A zero size only logs a warning; the content fields are still saved with it.
			var fileInformation = _fileSystemWrapper.GetFileInfo(finalPath);
			if (fileInformation.SizeOnDisk == 0)
			{
				_log.LogWarning("Warning " + finalPath + " is zip");
			}
			_metaDataStore.UpdateFileContentsFields(file, fileInformation);
			localEventsStore.Save(LocalEvent.DownloadEvent(file.FilePath, document.SelfLink));
			return file;
		}


		internal bool HasFilePathAndDocumentOnDisk(DesktopFile desktopFile, Document document)
		{
			// Every check must pass for the local copy to count as current: same link and version,
			// not still named as the temporary file, a positive recorded size, and the file
			// present on disk. A null record gives false.
			return desktopFile != null && desktopFile.SelfLink == document.SelfLink &&
				desktopFile.Version == document.Version &&
				desktopFile.FileName != TempFileName &&
				desktopFile.SizeInBytesOnDiskOnDownload > 0 &&
				HasFilePathAndDocumentOnDisk(desktopFile.FilePath);
		}

		private void SetPathAndSaveFileLocation(DesktopFile file, string newFilePath)
		{
			file.SetFilePath(newFilePath);
			_metaDataStore.UpdateFileLocationFields(file);
		}

		/// <summary>
		/// Swallows any exception so callers can go on with other directories, recording the failed
		/// directory in nonDeletedFiles.
		/// </summary>
		private void DeleteDirectoryAndIgnoreException(string directory, ICollection<string> nonDeletedFiles)
		{
			try
			{
				_fileSystemWrapper.DeleteDirectory(directory);
			}
			catch (Exception ex)
			{
				nonDeletedFiles.Add(directory);
				_log.LogError("The file at {0} could not be deleted because of an Exception: {1}", directory, ex);
			}
		}

		/// <summary>
		/// Paths within the limit come back unchanged. Otherwise the last occurrence of the
		/// extension is removed, the rest is cut to the limit minus the extension length, and the
		/// extension is re-appended. With a limit of 20, a 30-character path ending in .docx
		/// becomes its first 15 characters plus .docx.
		/// </summary>
		private string NormalizeFilePathForOsMaxFileLength(string filePath, string fileNameExtension)
		{
			if (filePath.Length <= _maxFilePathLength)
			{
				return filePath;
			}
			return filePath
				.Remove(filePath.LastIndexOf(fileNameExtension, StringComparison.Ordinal), fileNameExtension.Length)
				.Substring(0, _maxFilePathLength - fileNameExtension.Length) + fileNameExtension;
		}
	}
}
